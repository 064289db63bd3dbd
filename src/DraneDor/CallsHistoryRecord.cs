/*
 * One past call: its number, and whether it came in.
 */
namespace DraneDor
{
	public struct CallsHistoryRecord
	{
		public string phone;
		public bool is_incoming;
	}
}

using System.Runtime.InteropServices;

namespace DraneDor
{
	public class StringUtils
	{
		public static bool IsEmptyString(string s)
		{
			return (s == null) || (s.Length == 0);
		}
		
		/// <summary>
		/// Releases a COM object and leaves anything else alone.
		/// </summary>
		public static void CleanupObject2(object o)
		{
			if(o != null && Marshal.IsComObject(o))
				Marshal.ReleaseComObject(o);
		}
	}
}

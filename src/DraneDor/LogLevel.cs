namespace DraneDor
{
	/// <summary>
	/// Levels for Log.WriteLine; DEBUG lines are written only when the log level is raised.
	/// </summary>
	public class LogLevel
	{
		public const int DEBUG = 2;
	}
}

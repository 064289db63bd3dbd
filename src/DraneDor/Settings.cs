namespace DraneDor
{
	/// <summary>
	/// The user's settings, kept as XML by SettingsSaver.
	/// </summary>
	public class Settings
	{
		public bool show_popup = true;
		
		/// <summary>
		/// seconds a popup stays after its call ends, 0 closes it at once
		/// </summary>
		public int popup_close_delay = 5;
		
		/// <summary>
		/// the settings form opens on the first run
		/// </summary>
		public bool first_run = true;
		
		/// <summary>
		/// file name of the language in the lang folder
		/// </summary>
		public string lang = "en.lng";
		public bool log_on = false;
		public int log_level = 1;
	}
}

using System;
using System.IO;
using System.Xml.Serialization;

namespace DraneDor
{
	/// <summary>
	/// Keeps the settings as XML in the Rander folder of AppData, where the log is written.
	/// </summary>
	public class SettingsSaver
	{
		private static string FileName
		{
			get
			{
				string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Rander";
				Directory.CreateDirectory(dir);
				return dir + @"\settings.xml";
			}
		}
		
		/// <summary>
		/// A missing or unreadable file gives the defaults.
		/// </summary>
		public static Settings LoadSettingsFromFile()
		{
			try
			{
				using (StreamReader sr = new StreamReader(FileName))
					return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(sr);
			}
			catch
			{
				return new Settings();
			}
		}
		
		public static void SaveSettingsToFile(Settings settings)
		{
			using (StreamWriter sw = new StreamWriter(FileName))
				new XmlSerializer(typeof(Settings)).Serialize(sw, settings);
		}
	}
}

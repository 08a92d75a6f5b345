/*
 * Holds program settings as a lazily loaded singleton stored as XML under LocalAppData. Instance
 * loads the file once and falls back to a fresh default object if loading throws. Save writes that
 * shared instance back to FileName.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Sensor_Service_Software.Model;
using Utilities;

namespace Sensor_Service_Software.Settings
{
	public class ProgramSettings : Settings<ProgramSettings>
	{
		private static ProgramSettings instance = null;

		[XmlIgnore]
		public static string FileName = Environment.GetEnvironmentVariable("LocalAppData") + @"\QualaNo\" + Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name) + @"\Settings\ProgramSettings.xml";

		public int CalibWaitTime = 1;
		public int CalibSampleTime = 2;
		public string CalibrationPath;
		/// <summary>
		/// SHA-256 hash (hex) of the super user's password; empty, so the factory data stays closed
		/// until one is set here.
		/// </summary>
		public string SuperUserPasswordHash = string.Empty;

		public SettingsModel Settings = new SettingsModel();
		public WindowSettingsModel WindowSettings = new WindowSettingsModel();

		public void Save()
		{
			// This writes the static instance, whatever object Save is called on.
			instance.Save(FileName);
		}

		public static ProgramSettings Instance
		{
			get
			{
				if (instance == null)
				{
					try
					{
						instance = Load(FileName, FileAccess.ReadWrite);
					}
					catch
					{
						// The default object reaches disk only when Save is called.
						instance = new ProgramSettings();
					}
				}
				return instance;
			}
		}
	}
}

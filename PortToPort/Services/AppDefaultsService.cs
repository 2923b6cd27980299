/*
 * Keeps one process-wide ApplicationDefaults object and moves it to and from an XML file under the
 * user's local application-data folder. Loading replaces the static instance only when the file
 * exists and deserializes without error, and saving creates the folder if needed and then writes
 * the file. Callers load before reading AppDefaults and save after changing it.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using PortToPort.Classes;

namespace PortToPort.Services
{
    internal class AppDefaultsService
    {
        public static ApplicationDefaults AppDefaults { get; set; } = new ApplicationDefaults(); //only want one global defaults, so why not make it static?

        private static string _appDefaultsFileName = @"Defaults_DesktopV5.xml";

        /// <summary>
        /// Load application defaults from hard drive
        /// </summary>
        public static void LoadApplicationDefaultsFromFile()
        {
            try
            {
                var fileAndPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CalmeNix Plc\PortToPort" + @"\" + _appDefaultsFileName;
                // A missing file is not an error: the freshly constructed defaults stay in place,
                // as on a first run.
                if (!File.Exists(fileAndPath))
                    return;

                using (var reader = new StreamReader(fileAndPath))
                {
                    var serializer = new XmlSerializer(AppDefaults.GetType());
                    AppDefaults = (ApplicationDefaults) serializer.Deserialize(reader.BaseStream);
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure is shown to the user and leaves AppDefaults unchanged,
                // because the assignment only happens after Deserialize returns.
                MessageBox.Show(string.Format("Unable to load application settings.\n\n{0}", e),"System Initialisation", MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Saves application attributes to hard drive
        /// </summary>
        public static void SaveApplicationDefaultsToFile()
        {
            var ser = new XmlSerializer(AppDefaults.GetType());
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CalmeNix Plc\PortToPort";
            // CreateDirectory does nothing when the folder already exists, so the save also works
            // on a first run.
            Directory.CreateDirectory(dir);
            using (var writer = new StreamWriter(dir + @"\" + _appDefaultsFileName))
                ser.Serialize(writer.BaseStream, AppDefaults);
        }
    }
}

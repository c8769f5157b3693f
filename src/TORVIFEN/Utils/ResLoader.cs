using System.IO;
using System.Reflection;

namespace TORVIFEN.Utils
{
    public class ResLoader
    {
        /// <summary>
        /// filePath is appended after a fixed namespace prefix, so "devices.json" becomes
        /// "TORVIFEN.EmbeddedResources.devices.json".
        /// </summary>
        public static string LoadDevicesFromResources( string filePath)
        {
            // Получение текущей сборки
            var assembly = Assembly.GetExecutingAssembly();

            // Полное имя ресурса
            string resourceName = $"TORVIFEN.EmbeddedResources.{filePath}";

            // An unknown name gives a null stream, and StreamReader then throws.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

}

using System;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;

namespace AbZip.Serialization
{
    /// <summary>
    /// Keeps an object as XML in one entry of a password-protected zip file.
    /// </summary>
    public static class ZipedXmlSerializationHelper
    {
        public static void SerializeToFileInZip(object value, string entryName, string zipPath, string password)
        {
            var xml = new MemoryStream();
            new XmlSerializer(value.GetType()).Serialize(xml, value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath)));
            using (var zip = File.Exists(zipPath) ? ZipFile.Read(zipPath) : new ZipFile())
            {
                zip.Password = password;
                zip.UpdateEntry(entryName, xml.ToArray());
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// Null when the zip or the entry is not there.
        /// </summary>
        public static object DeserializeFromFileInZip(Type type, string entryName, string zipPath, string password)
        {
            if (!File.Exists(zipPath)) return null;
            using (var zip = ZipFile.Read(zipPath))
            {
                var entry = zip[entryName];
                if (entry == null) return null;
                using (var reader = entry.OpenReader(password))
                    return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}

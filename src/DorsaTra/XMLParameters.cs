using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace DorsaTra.Helpers
{
    /// <summary>
    /// Saves an object's public properties to an XML file in ConfigurationFolder, and fills an
    /// existing object back from such a file.
    /// </summary>
    public class XMLParameters
    {
        public string ConfigurationFolder { get; set; } = "";

        public void Save(object obj, string fileName)
        {
            using (var writer = new StreamWriter(Path.Combine(ConfigurationFolder, fileName)))
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
        }

        /// <summary>
        /// The object keeps its values when the file does not exist yet.
        /// </summary>
        public void Load(object obj, string fileName)
        {
            string path = Path.Combine(ConfigurationFolder, fileName);
            if (!File.Exists(path))
                return;
            object loaded;
            using (var reader = new StreamReader(path))
                loaded = new XmlSerializer(obj.GetType()).Deserialize(reader);
            foreach (PropertyInfo p in obj.GetType().GetProperties())
                if (p.CanRead && p.CanWrite)
                    p.SetValue(obj, p.GetValue(loaded));
        }
    }
}

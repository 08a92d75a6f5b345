using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    /// <summary>
    /// Settings kept as an XML file: T's public fields and properties are written by Save and read by Load.
    /// </summary>
    public class Settings<T> where T : Settings<T>, new()
    {
        /// <summary>Writes this object to fileName, creating its folder where needed.</summary>
        public void Save(string fileName)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(directory);
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                new XmlSerializer(typeof(T)).Serialize(stream, this);
        }

        /// <summary>Reads a T from fileName; throws when the file is missing or not valid.</summary>
        public static T Load(string fileName, FileAccess access)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, access))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}

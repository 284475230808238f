/*
 * Saves an object as plain XML through XmlSerializer and reads it back; file IO in UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Core.Utilities
{
    public class XmlSaver
    {
        public string SerializeObject(object pObject, Type ty)
        {
            var serializer = new XmlSerializer(ty);
            // The writer reports UTF-8, so the XML declaration says utf-8 and matches how
            // CreateXML writes the file.
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, pObject);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns an object the caller must cast to ty; XML that does not fit ty makes Deserialize
        /// throw InvalidOperationException.
        /// </summary>
        public object DeserializeObject(string xml, Type ty)
        {
            var serializer = new XmlSerializer(ty);
            using (var reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }

        public void CreateXML(string fileName, string data)
        {
            // Overwrites any existing file; Encoding.UTF8 here also writes a byte order mark,
            // which LoadXML's read skips.
            File.WriteAllText(fileName, data, Encoding.UTF8);
        }

        public string LoadXML(string file)
        {
            return File.ReadAllText(file, Encoding.UTF8);
        }

        public bool hasFile(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>Declares the UTF-8 that the file is written in.</summary>
        class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// A plain StringWriter reports UTF-16, and XmlSerializer would copy that into the
            /// declaration.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}

// Stand-in: sostituisce l'SDK del produttore "Aves.Net.Tools.SDK.Core" (non disponibile in alcun registro).
// Contiene solo i membri che il vecchio ArchiviaDoc chiama, ciascuno con un'implementazione reale.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Aves.Net.Tools.SDK.Core
{
    public static class ObjectsUtils
    {
        /// <summary>
        /// Serializza l'oggetto in XML con XmlSerializer.
        /// </summary>
        public static string ConvertToXML(object obj, bool omitXmlDeclaration, bool indent, Encoding encoding)
        {
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = indent, Encoding = encoding };
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                }
                return encoding.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// Deserializza l'XML e copia nell'istanza data le proprietà presenti nel file: quelle
        /// assenti mantengono il valore attuale.
        /// </summary>
        public static void LoadInstanceFromXML<T>(string xml, ref T instance)
        {
            T loaded;
            using (StringReader reader = new StringReader(xml))
            {
                loaded = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                XmlAttributeAttribute attribute = property.GetCustomAttribute<XmlAttributeAttribute>();
                XmlElementAttribute element = property.GetCustomAttribute<XmlElementAttribute>();
                bool present = attribute != null
                    ? root.HasAttribute(string.IsNullOrEmpty(attribute.AttributeName) ? property.Name : attribute.AttributeName)
                    : root[element == null || string.IsNullOrEmpty(element.ElementName) ? property.Name : element.ElementName] != null;
                if (present)
                {
                    property.SetValue(instance, property.GetValue(loaded));
                }
            }
        }
    }

    public static class FilesUtils
    {
        public enum NotExistentFileNameIdentifiers
        {
            ByIndex
        }

        public static bool TryToDelete(string filePath)
        {
            return TryToDelete(filePath, false);
        }

        /// <summary>
        /// Cancella il file senza sollevare eccezioni; con resetAttributes toglie prima la sola
        /// lettura. Vero se il file non esiste più.
        /// </summary>
        public static bool TryToDelete(string filePath, bool resetAttributes)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    if (resetAttributes)
                    {
                        File.SetAttributes(filePath, FileAttributes.Normal);
                    }
                    File.Delete(filePath);
                }
                return !File.Exists(filePath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Restituisce nella cartella un percorso libero: nome, separatore, indice ed estensione
        /// (per esempio "DOC1.PDF", "DOC2.PDF").
        /// </summary>
        public static string GetNotExistentFileName(string directoryPath, string fileName, string separator, string extension, NotExistentFileNameIdentifiers identifier)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string path;
            int index = 0;
            do
            {
                index++;
                path = Path.Combine(directoryPath, name + separator + index.ToString() + extension);
            }
            while (File.Exists(path) || Directory.Exists(path));
            return path;
        }
    }

    public static class PathsUtils
    {
        /// <summary>
        /// Unisce le parti con un solo separatore "\" fra l'una e l'altra.
        /// </summary>
        public static string CombineWinPath(params string[] parts)
        {
            StringBuilder path = new StringBuilder();
            foreach (string part in parts.Where(p => !string.IsNullOrEmpty(p)))
            {
                if (path.Length == 0)
                {
                    path.Append(part.TrimEnd('\\', '/'));
                }
                else
                {
                    path.Append('\\').Append(part.Trim('\\', '/'));
                }
            }
            return path.ToString();
        }
    }

    public static class ApplicationsUtils
    {
        /// <summary>
        /// La linea di comando senza il programma: gli argomenti separati da uno spazio, fra
        /// virgolette quelli che ne contengono.
        /// </summary>
        public static string GetFullCommandLine()
        {
            return string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
        }
    }

    public static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string GetNotNull(this string value)
        {
            return value ?? string.Empty;
        }
    }

    public static class AvesUtils
    {
        /// <summary>
        /// I file scambiati con il terminale, nella codifica predefinita del sistema.
        /// </summary>
        public static class File
        {
            public static string ReadAllTerminalFile(string filePath)
            {
                return System.IO.File.ReadAllText(filePath, Encoding.Default);
            }

            public static void AppendAllTextOnTerminalFile(string filePath, string text)
            {
                System.IO.File.AppendAllText(filePath, text, Encoding.Default);
            }
        }

        public static class App
        {
            /// <summary>
            /// La versione nel formato del terminale: "maggiore.minore", con la build se richiesta.
            /// </summary>
            public static string GetAvesTerminalFormatVersion(Version version, bool includeBuild)
            {
                return includeBuild ? string.Format("{0}.{1}.{2}", version.Major, version.Minor, Math.Max(version.Build, 0)) : string.Format("{0}.{1}", version.Major, version.Minor);
            }
        }
    }
}

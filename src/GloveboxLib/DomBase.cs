/*
 * Keeps one XML document in memory, loaded from folder/fileName when that file exists or else
 * started as a bare root element, and nothing reaches disk until Save. Settings and items are the
 * same thing underneath: child elements of the root, settings looked up by element name and items
 * by position among all child elements, so settings count as items too. The bool readers parse the
 * string readers' results.
 */
using System.IO;
using System.Xml;

namespace GloveboxLib
{
    /// <summary>
    /// One XML file of named settings and of items, read at construction and written by Save().
    /// </summary>
    public class DomBase
    {
        private readonly string filePath;
        private readonly XmlDocument dom = new XmlDocument();

        public DomBase(string folder, string fileName)
        {
            filePath = Path.Combine(folder, fileName);
            if (File.Exists(filePath))
            {
                dom.Load(filePath);
            }
            else
            {
                // The root is named after the file without its extension, e.g. "options.xml" gives
                // an empty <options/>.
                dom.AppendChild(dom.CreateElement(Path.GetFileNameWithoutExtension(fileName)));
            }
        }

        public void Save()
        {
            dom.Save(filePath);
        }

        // ------------------- Settings ------------------- //

        /// <param name="attribute">the setting's attribute, or null for the setting's own text</param>
        public string GetValue(string name, string attribute, string defaultValue)
        {
            // The indexer returns the first child element with this name, so with duplicates only
            // the first is read or written.
            XmlElement setting = dom.DocumentElement[name];
            // A missing attribute yields the default, not an empty string.
            if (setting == null || (attribute != null && !setting.HasAttribute(attribute)))
            {
                return defaultValue;
            }
            return attribute == null ? setting.InnerText : setting.GetAttribute(attribute);
        }

        public bool GetValue(string name, string attribute, bool defaultValue)
        {
            return ToBool(GetValue(name, attribute, null), defaultValue);
        }

        public void SetValue(string name, string attribute, string value)
        {
            // A first SetValue creates the setting's element, so later reads find it.
            XmlElement setting = dom.DocumentElement[name] ??
                (XmlElement)dom.DocumentElement.AppendChild(dom.CreateElement(name));
            if (attribute == null)
            {
                setting.InnerText = value;
            }
            else
            {
                setting.SetAttribute(attribute, value);
            }
        }

        // ------------------- Items ------------------- //

        public int ItemCount
        {
            get { return Items.Count; }
        }

        public string GetAttributeValue(int index, string attribute, string defaultValue)
        {
            XmlElement item = (XmlElement)Items[index];
            return item.HasAttribute(attribute) ? item.GetAttribute(attribute) : defaultValue;
        }

        public bool GetAttributeValue(int index, string attribute, bool defaultValue)
        {
            return ToBool(GetAttributeValue(index, attribute, null), defaultValue);
        }

        /// <summary>
        /// Removes every item.
        /// </summary>
        public void Clear()
        {
            // RemoveAll also drops the root's own attributes and every setting element, not only
            // items.
            dom.DocumentElement.RemoveAll();
        }

        /// <summary>
        /// Adds a new item.
        /// </summary>
        public XmlNode NewNode(string name)
        {
            return dom.DocumentElement.AppendChild(dom.CreateElement(name));
        }

        public void AppendAttribute(XmlElement element, string name, string value)
        {
            element.SetAttribute(name, value);
        }

        private XmlNodeList Items
        {
            // "*" matches child elements only, skipping text and comments, and is evaluated anew
            // on each use, so indexes follow the current children.
            get { return dom.DocumentElement.SelectNodes("*"); }
        }

        private static bool ToBool(string value, bool defaultValue)
        {
            bool result;
            // TryParse accepts "true" or "false" in any case; null, empty or "yes" give the
            // default.
            return bool.TryParse(value, out result) ? result : defaultValue;
        }
    }
}

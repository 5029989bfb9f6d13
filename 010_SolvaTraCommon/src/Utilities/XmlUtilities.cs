using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Null-tolerant reads from LINQ to XML trees.
    /// </summary>
    public static class XmlUtilities
    {
        /// <summary>
        /// The attribute's value, or null when the element or the attribute is missing.
        /// </summary>
        public static string GetAttributeVal(XElement element, string name)
        {
            XAttribute attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// The attribute's value as an int, or 0 when it is missing or not a number.
        /// </summary>
        public static int GetAttributeIntVal(XElement element, string name)
        {
            int value;
            return int.TryParse(GetAttributeVal(element, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// The first element with this name in the tree (the root included), or null.
        /// </summary>
        public static XElement GetElement(XContainer container, string name)
        {
            return container.Descendants(name).FirstOrDefault();
        }

        /// <summary>
        /// The value of the first element with this name in the tree, or null.
        /// </summary>
        public static string GetElementVal(XContainer container, string name)
        {
            XElement element = GetElement(container, name);
            return element == null ? null : element.Value;
        }
    }
}

/*
 * Builds the sample data model from an XML file. Load reads each Context element under the root
 * into a ConsistentNode tree and keys the trees by name. ReadNode recurses through the XML: an
 * element named Value becomes a leaf read by ReadValue, and any other element becomes a nested
 * node. ReadValue turns the value text and any range bounds into CLR values through Parse, which
 * picks the type from the type attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.DataModel;
using torneTec.HostCoreServer.RealTimeApplication;

namespace Example
{
    /// <summary>The modes of a channel, an enum value of the sample data model.</summary>
    public enum ChannelMode
    {
        Off,
        Input,
        Output
    }

    /// <summary>
    /// Reads a data model file: contexts of nodes and values. A value has a type (string, int,
    /// double, bool, double[], int-list or enum:TypeName), a value, and optionally a unit, a range
    /// (min/max with minIncluded/maxIncluded, items, or maxLength), readOnly and enabled. A context
    /// marked proxied="true" gets a proxy manager.
    /// </summary>
    public static class DataModelFile
    {
        public static IDictionary<string, IConsistentElement> Load(string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            Dictionary<string, IConsistentElement> contexts = new Dictionary<string, IConsistentElement>();
            // SelectNodes("Context") matches only direct children of the root element. A Context
            // element nested deeper is read by ReadNode as an ordinary node and gets no proxy.
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Context"))
            {
                ConsistentNode context = ReadNode(element);
                if (element.GetAttribute("proxied") == "true")
                {
                    // The new instance is not stored anywhere, so whatever it does has to happen
                    // in its constructor.
                    new ProxyManager(context);
                }
                // Dictionary.Add throws ArgumentException on a repeated key, so two contexts with
                // the same name make the whole Load fail.
                contexts.Add(context.Name, context);
            }
            return contexts;
        }

        private static ConsistentNode ReadNode(XmlElement element)
        {
            ConsistentNode node = new ConsistentNode(element.GetAttribute("name"));
            // GetAttribute gives an empty string for a missing attribute. A node is therefore
            // enabled unless the attribute is exactly "false".
            node.Enabled = element.GetAttribute("enabled") != "false";
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                // ChildNodes also holds text, whitespace and comment nodes. Only elements become
                // children.
                if (childElement == null)
                {
                    continue;
                }
                // The cast gives both branches of the conditional one type. ConsistentValue and
                // ConsistentNode do not convert to each other, so the expression would not compile
                // without it.
                node.Add(childElement.Name == "Value" ? (ConsistentElement)ReadValue(childElement) : ReadNode(childElement));
            }
            return node;
        }

        private static ConsistentValue ReadValue(XmlElement element)
        {
            string type = element.GetAttribute("type");
            ConsistentValue value = new ConsistentValue(element.GetAttribute("name"), Parse(type, element.GetAttribute("value")));
            value.Enabled = element.GetAttribute("enabled") != "false";
            // Unlike Enabled, ReadOnly defaults to false: only the exact text "true" sets it.
            value.ReadOnly = element.GetAttribute("readOnly") == "true";
            if (element.HasAttribute("unit"))
            {
                value.Unit = element.GetAttribute("unit");
            }
            // The range kinds exclude each other and are tried in the order maxLength, items, min.
            // An element carrying several of them gets only the first one found.
            if (element.HasAttribute("maxLength"))
            {
                value.Range = new StringLengthRange(int.Parse(element.GetAttribute("maxLength"), CultureInfo.InvariantCulture));
            }
            else if (element.HasAttribute("items"))
            {
                List<string> items = new List<string>(element.GetAttribute("items").Split(';'));
                // Only type "int" gives typed items, so items="1;2;5" becomes an ItemRange<int> of
                // 1, 2 and 5. Every other type, double and enum included, keeps the split texts as
                // an ItemRange<string>.
                value.Range = type == "int" ? (IRange)new ItemRange<int>(items.ConvertAll(delegate(string s) { return (int)Parse(type, s); }))
                    : new ItemRange<string>(items);
            }
            else if (element.HasAttribute("min"))
            {
                bool minIncluded = element.GetAttribute("minIncluded") != "false";
                bool maxIncluded = element.GetAttribute("maxIncluded") != "false";
                object min = Parse(type, element.GetAttribute("min"));
                // When min is given, max is required too. A missing max reaches Parse as an empty
                // text, which int.Parse and double.Parse reject with FormatException.
                object max = Parse(type, element.GetAttribute("max"));
                // Any type other than "int" takes the double branch. There the unboxing cast
                // throws InvalidCastException unless Parse returned a double, so min/max ranges
                // work only for "int" and "double".
                value.Range = type == "int" ? (IRange)new MinMaxRange<int>((int)min, (int)max, minIncluded, maxIncluded)
                    : new MinMaxRange<double>((double)min, (double)max, minIncluded, maxIncluded);
            }
            return value;
        }

        private static object Parse(string type, string text)
        {
            // The invariant culture makes "1.5" parse the same way whatever the machine's locale
            // is.
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "int":
                    return int.Parse(text, invariant);
                case "double":
                    return double.Parse(text, invariant);
                case "bool":
                    return bool.Parse(text);
                case "double[]":
                    // "1.5;2" gives the array {1.5, 2.0}. An empty part, as in "1;;2", makes
                    // double.Parse throw.
                    return Array.ConvertAll(text.Split(';'), delegate(string s) { return double.Parse(s, invariant); });
                case "int-list":
                    return new List<string>(text.Split(';')).ConvertAll(delegate(string s) { return int.Parse(s, invariant); });
                case "string":
                // A Value element without a type attribute gives an empty type and is read as a
                // string.
                case "":
                    return text;
            }
            if (type.StartsWith("enum:"))
            {
                // Substring(5) cuts off the five-character prefix "enum:", so
                // "enum:Example.ChannelMode" looks up Example.ChannelMode. The text may be a
                // member name such as "Output" or a number, and Enum.Parse matches names
                // case-sensitively here.
                return Enum.Parse(AssemblyLoader.GetType(type.Substring(5)), text);
            }
            throw new FormatException("Unknown value type '" + type + "'.");
        }
    }
}

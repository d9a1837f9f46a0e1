// Stand-in for the host (nopCommerce): attribute XML helpers shared by the product and checkout attribute parsers. Not the real host.
using System.Xml.Linq;

namespace Nop.Services.Catalog
{
    internal static class AttributesXml
    {
        public static Dictionary<int, List<string>> Parse(string xml, string element)
        {
            var result = new Dictionary<int, List<string>>();
            if (string.IsNullOrWhiteSpace(xml))
                return result;
            try
            {
                foreach (var node in XElement.Parse(xml).Elements(element))
                {
                    if (!int.TryParse((string)node.Attribute("ID"), out var id))
                        continue;
                    if (!result.TryGetValue(id, out var values))
                        result[id] = values = new List<string>();
                    values.AddRange(node.Elements(element + "Value").Select(v => (string)v.Element("Value") ?? string.Empty));
                }
            }
            catch (System.Xml.XmlException)
            {
            }
            return result;
        }

        public static string Add(string xml, string element, int id, string value)
        {
            XElement root;
            try { root = string.IsNullOrWhiteSpace(xml) ? new XElement("Attributes") : XElement.Parse(xml); }
            catch (System.Xml.XmlException) { root = new XElement("Attributes"); }
            var node = root.Elements(element).FirstOrDefault(e => (string)e.Attribute("ID") == id.ToString());
            if (node == null)
                root.Add(node = new XElement(element, new XAttribute("ID", id)));
            node.Add(new XElement(element + "Value", new XElement("Value", value)));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public static string Remove(string xml, string element, int id)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return string.Empty;
            try
            {
                var root = XElement.Parse(xml);
                root.Elements(element).Where(e => (string)e.Attribute("ID") == id.ToString()).Remove();
                return root.HasElements ? root.ToString(SaveOptions.DisableFormatting) : string.Empty;
            }
            catch (System.Xml.XmlException)
            {
                return string.Empty;
            }
        }

        public static bool AreEqual(string xml1, string xml2, string element)
        {
            var a = Parse(xml1, element);
            var b = Parse(xml2, element);
            // Values compare trimmed but case-sensitive here, whereas nopCommerce's attribute
            // parsers compare them ignoring case.
            return a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var v)
                && p.Value.Select(x => x.Trim()).OrderBy(x => x).SequenceEqual(v.Select(x => x.Trim()).OrderBy(x => x)));
        }
    }
}

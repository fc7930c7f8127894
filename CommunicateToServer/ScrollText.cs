/*
 * Fetches scrolltext.xml from the configured server URL and turns each Line element into a Line
 * object holding text, a link and a color looked up by name. Any failure while loading or reading
 * returns an empty list instead of throwing.
 */
using System.Collections.Generic;
using System.Drawing;

namespace CommunicateToServer
{
    public class ScrollText
    {
        public class Line
        {
            private string text;
            private string url;
            private Color foreColor;

            public string Text
            {
                get { return text; }
                set { text = value; }
            }
            public string Url
            {
                get { return url; }
                set { url = value; }
            }
            public Color ForeColor
            {
                get { return foreColor; }
                set { foreColor = value; }
            }
        }

        public static List<Line> GetLines()
        {
            try
            {
                Common.SoftConfig config = Common.SoftConfig.GetInstance();
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Clearing the resolver keeps the loader from fetching external resources such as
                // DTDs that the downloaded document references.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(config.ServerUrl + "/scrolltext.xml");
                System.Xml.XmlElement xmlE = xmlDoc.DocumentElement;
                // Only direct children of the root element named Line are read.
                System.Xml.XmlNodeList xmlNodeList = xmlE.SelectNodes("Line");
                List<Line> lines = new List<Line>();
                foreach (System.Xml.XmlNode node in xmlNodeList)
                {
                    Line line = new Line();
                    // If the Text, Url or Color attribute is missing, the indexer yields null and
                    // reading Value throws, so the catch below discards every line, not just the
                    // bad one.
                    line.Text = node.Attributes["Text"].Value;
                    line.Url = node.Attributes["Url"].Value;
                    // An unrecognized color name does not throw here.
                    line.ForeColor = Color.FromName(node.Attributes["Color"].Value);
                    lines.Add(line);
                }
                return lines;
            }
            catch
            {
                return new List<Line>();
            }
        }

    }
}

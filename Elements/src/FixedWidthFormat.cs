/*
 * Describes a fixed-width text layout in which each element reads a slice of the line set by its
 * position and width. Padding is trimmed from the side away from the element's justification.
 * processLine rejects empty lines and lines too short for any slice, then cuts the line with
 * parseLine and standardizes each slice through the element at the same index. toXml and fromXml
 * write and read the padding character, the position base and, for each element, its slice
 * settings plus its name, rep, label and id. Elements stay in the order added, which is both
 * column order and the order in which statistics are updated.
 */
namespace Elements
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    using Belsarel.Utilities;

    using Belsarel.IElements;

    public class FixedWidthFormat : Format, IFixedWidthFormat
    {
        /// <summary>
        /// Each entry pairs an ICDE with the slice settings that locate its column.
        /// </summary>
        private List<FixedWidthElement> FWEs = null;
        /// <summary>
        /// parseLine trims with each element's own PaddingChar, not with this format-level value.
        /// </summary>
        public char paddingChar { get; set; }
        public PositionBase positionBase { get; set; }

        public FixedWidthFormat()
        {
            this.FWEs = new List<FixedWidthElement>();
            this.type = "fixedWidth";
            this.paddingChar = ' ';
            // Positions default to zero-based; with PositionBase.one parseLine counts them from one.
            this.positionBase = PositionBase.zero;
        }

        public override bool HasHeader
        {
            // Fixed-width lines never have a header here: the getter always gives false, and the
            // setter throws.
            get
            {
                return false;
            }
            set
            {
                throw new Exception("Cannot call set for FixedWidthFormat");
            }
        }
        public override int NumElements { get { return FWEs.Count; } }
        public override ICDE getElement(int ndx)
        {
            return FWEs[ndx].cde;
        }
        public override IList<ICDE> getElements()
        {
            // Builds a new list, so unlike DelimitedFormat, changes to the result do not reach
            // FWEs.
            return this.FWEs.Select(x => x.cde).ToList();
        }
        public override List<string> parseLine(string line)
        {
            List<string> ans = new List<string>();
            string val;
            foreach (FixedWidthElement fwe in this.FWEs)
            {
                // The start index is Position minus the base's integer value. For example, a base
                // worth 1 with Position 5 and Width 3 takes indexes 4 to 6. Substring throws if
                // the slice runs past the end, which processLine checks for beforehand.
                val = line.Substring(fwe.Position - (int)positionBase, fwe.Width);
                // TrimEnd and TrimStart remove every repeated pad character. For example, a
                // right-justified slice "0070" with '0' padding gives "70", and a left-justified
                // "ab  " with space padding gives "ab".
                if (fwe.Justification == Justification.left)
                {
                    ans.Add(val.TrimEnd(fwe.PaddingChar));
                }
                else
                {
                    ans.Add(val.TrimStart(fwe.PaddingChar));
                }
            }
            return ans;
        }

        public override ReadResult processLine(string line, out List<string> rawCols, out List<string> stdCols)
        {
            ReadResult errorID = ReadResult.OK;
            rawCols = null;
            stdCols = null;

            // An empty line is not parsed, since it reaches no element's position.
            if (line.Length == 0)
            {
                return ReadResult.EMPTY;
            }
            // A line that ends before an element's last position cannot be cut into its fields.
            if (FWEs.Any(fwe => line.Length < fwe.Position - (int)positionBase + fwe.Width))
            {
                return ReadResult.BAD;
            }
            rawCols = parseLine(line);
            if (rawCols.Count == FWEs.Count)
            {
                stdCols = new List<string>();
                for (int cn = 0; cn < rawCols.Count; cn++)
                {
                    // Slice cn is standardized by element cn.
                    stdCols.Add(FWEs[cn].cde.standardize(rawCols[cn]));
                }
            }
            else
            {
                errorID = ReadResult.BAD;
            }
            return errorID;
        }
        public override void updateStats(List<ICDEStatistics> stats)
        {
            for (int ndx = 0; ndx < FWEs.Count; ndx++)
            {
                // stats must hold at least as many entries as there are elements.
                stats[ndx].update(this.FWEs[ndx].cde);
            }
        }

        public override string toXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();

                writer.WriteStartElement("format");
                writer.WriteAttributeString("id", this.ID);
                writer.WriteAttributeString("assembly", this.assembly);
                writer.WriteAttributeString("type", this.type);
                writer.WriteAttributeString("name", this.Name);

                writer.WriteStartElement("fixedWidthFormat");
                writer.WriteAttributeString("paddingChar", TokenFactory.charToXml(this.paddingChar));
                // Enum ToString writes the member name, which Enum.Parse in fromXml reads back;
                // the same holds for justification below.
                writer.WriteAttributeString("positionBase", this.positionBase.ToString());

                writer.WriteStartElement("fixedWidthElements");
                foreach (FixedWidthElement fwe in this.FWEs)
                {
                    writer.WriteStartElement("fixedWidthElement");
                    // Position is written as given, not adjusted for the base, so it is read back
                    // under the base saved beside it.
                    writer.WriteAttributeString("position", fwe.Position.ToString());
                    writer.WriteAttributeString("width", fwe.Width.ToString());
                    writer.WriteAttributeString("paddingChar", TokenFactory.charToXml(fwe.PaddingChar));
                    writer.WriteAttributeString("justification", fwe.Justification.ToString());
                    // The element's fields are written here inline, nested inside each
                    // fixedWidthElement, rather than through writeXmlElement.
                    writer.WriteStartElement("element");
                    writer.WriteAttributeString("name", fwe.cde.Name);
                    writer.WriteAttributeString("rep", fwe.cde.getRep());
                    writer.WriteAttributeString("label", fwe.cde.Label);
                    writer.WriteAttributeString("id", fwe.cde.ID);
                    writer.WriteEndElement(); // end of element
                    writer.WriteEndElement(); // end of fixedWidthElement
                }
                writer.WriteEndElement(); // end of fixedWidthElements
                writer.WriteEndElement(); // end of fixedWidthFormat
                writer.WriteEndDocument();
            }
            return sb.ToString();
        }
        public static FixedWidthFormat fromXml(string xml)
        {
            FixedWidthFormat format = new FixedWidthFormat();
            XDocument doc = XDocument.Parse(xml);
            XElement formatElement = doc.Element("format");

            format.ID = formatElement.Attribute("id").Value;
            format.assembly = formatElement.Attribute("assembly").Value;
            format.type = formatElement.Attribute("type").Value;
            format.Name = formatElement.Attribute("name").Value;

            XElement fixedWidthFormat = formatElement.Element("fixedWidthFormat");

            format.paddingChar = TokenFactory.xmlToChar(fixedWidthFormat.Attribute("paddingChar").Value);
            // Enum.Parse throws ArgumentException for a name that is not a member.
            format.positionBase = (PositionBase)Enum.Parse(typeof(PositionBase), fixedWidthFormat.Attribute("positionBase").Value);

            CDEFactory factory = new CDEFactory();

            // Elements are added in document order, which sets column order.
            var xFixedWidthElements = fixedWidthFormat.Element("fixedWidthElements").Descendants("fixedWidthElement");

            int position;
            int width;
            char fwePaddingChar;
            Justification justification;
            XElement xElement;
            ICDE cde;

            foreach (XElement xFWE in xFixedWidthElements)
            {
                position = int.Parse(xFWE.Attribute("position").Value);
                width = int.Parse(xFWE.Attribute("width").Value);
                fwePaddingChar = TokenFactory.xmlToChar(xFWE.Attribute("paddingChar").Value);
                justification = (Justification)Enum.Parse(typeof(Justification), xFWE.Attribute("justification").Value);
                xElement = xFWE.Element("element");
                cde = factory.makeCDE(xElement.Attribute("name").Value);
                cde.setRep(xElement.Attribute("rep").Value);
                cde.Label = xElement.Attribute("label").Value;
                cde.ID = xElement.Attribute("id").Value;
                format.addElement(cde, position, width, justification, fwePaddingChar);
            }
            return format;
        }
        public void addElement(ICDE element, int position, int width, Justification justification, char paddingChar)
        {
            // Elements are appended, so the order of calls is column order.
            this.FWEs.Add(new FixedWidthElement()
            {
                cde = element, 
                Position = position, 
                Width = width, 
                Justification = justification, 
                PaddingChar = paddingChar
            });
        }
    }
}

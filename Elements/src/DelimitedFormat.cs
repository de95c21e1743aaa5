/*
 * Describes a character-delimited text layout as an ordered list of elements, one per column, and
 * uses it to split and standardize lines. processLine splits a line through FileParser with the
 * field delimiter and text qualifier. When the column count equals the element count, it runs each
 * column through the element at the same index. toXml writes the settings and lets each element
 * write itself; fromXml reads them back, rebuilding each element from its name, rep, label and id.
 * discoverElements rebuilds the list by guessing a type for each column of one sample line. The
 * list is indexed in step with the columns by processLine, updateStats and getElement.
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

    public class DelimitedFormat : Format, IDelimitedFormat
    {
        /// <summary>
        /// Element order is column order: index n standardizes column n and updates statistics
        /// entry n.
        /// </summary>
        private List<ICDE> cdes;
        public char LineDelimiter { get; set; }
        public char FieldDelimiter { get; set; }
        public char TextQualifier { get; set; }

        public DelimitedFormat()
        {
            cdes = new List<ICDE>();
            type = "delimited";
            LineDelimiter = '\0';
            FieldDelimiter = ',';
            TextQualifier = '\0';
        }

        public override bool HasHeader{ get; set; }
        public override int NumElements { get { return cdes.Count; } }
        public override ICDE getElement(int ndx)
        {
            return cdes[ndx];
        }
        public override IList<ICDE> getElements()
        {
            // Returns the internal list itself, so changes a caller makes to it change this
            // format.
            return cdes;
        }

        public override string toXml()
        {
            StringBuilder sb = new StringBuilder();
            // The writer must be disposed, closing the using block, before sb is read, so that
            // everything written is flushed into the builder.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();

                writer.WriteStartElement("format");
                writer.WriteAttributeString("id", this.ID);
                writer.WriteAttributeString("assembly", this.assembly);
                writer.WriteAttributeString("type", this.type);
                writer.WriteAttributeString("name", this.Name);


                writer.WriteStartElement("delimitedFormat");
                // bool.ToString gives "True" or "False", which Boolean.Parse in fromXml reads
                // back.
                writer.WriteAttributeString("hasHeader", this.HasHeader.ToString());
                // charToXml here and xmlToChar in fromXml form the pair that carries each
                // delimiter character through the XML.
                writer.WriteAttributeString("lineDelimiter", TokenFactory.charToXml(LineDelimiter));
                writer.WriteAttributeString("fieldDelimiter", TokenFactory.charToXml(FieldDelimiter));
                writer.WriteAttributeString("textQualifier", TokenFactory.charToXml(TextQualifier));

                writer.WriteStartElement("elements");
                foreach (ICDE cde in this.cdes)
                {
                    cde.writeXmlElement(writer);
                }
                writer.WriteEndElement(); // end of elements

                writer.WriteEndElement(); // end of delimitedFormat

                writer.WriteEndDocument();
            }

            return sb.ToString();
        }

        public override ReadResult processLine(string line, out List<string> rawCols, out List<string> stdCols)
        {
            ReadResult errorID = ReadResult.OK;

            // Both out lists start null; stdCols stays null whenever the column count does not
            // match.
            rawCols = null;
            stdCols = null;

            // An empty line is flagged as empty; parsing still runs, but the column-count check
            // below leaves that result as it is.
            if (line.Length == 0)
            {
                errorID = ReadResult.EMPTY;
            }
            rawCols = parseLine(line);
            // For example, with three elements the line "a,b" gives two columns, so the result is
            // BAD, stdCols stays null and rawCols still holds the two values.
            if (rawCols.Count == cdes.Count)
            {
                stdCols = new List<string>();
                for (int cn = 0; cn < rawCols.Count; cn++)
                {
                    // Column cn is standardized by element cn.
                    stdCols.Add(cdes[cn].standardize(rawCols[cn]));
                }
            }
            else if (errorID != ReadResult.EMPTY)
            {
                errorID = ReadResult.BAD;
            }
            return errorID;
        }

        public override List<string> parseLine(string line)
        {
            return FileParser.parseLine(line, FieldDelimiter, TextQualifier);
        }
        public override void updateStats(List<ICDEStatistics> stats)
        {
            // stats must hold at least as many entries as there are elements, or the indexer
            // throws.
            for (int ndx = 0; ndx < cdes.Count; ndx++)
            {
                stats[ndx].update(cdes[ndx]);
            }
        }

        public static DelimitedFormat fromXml(string xml)
        {
            DelimitedFormat format = new DelimitedFormat();
            // Every element and attribute read below must exist; a missing one makes Element or
            // Attribute return null, and the next access throws.
            XDocument doc = XDocument.Parse(xml);
            XElement formatElement = doc.Element("format");

            format.ID = formatElement.Attribute("id").Value;
            format.assembly = formatElement.Attribute("assembly").Value;
            format.type = formatElement.Attribute("type").Value;
            format.Name = formatElement.Attribute("name").Value;

            XElement delimitedFormat = formatElement.Element("delimitedFormat");

            format.HasHeader = Boolean.Parse(delimitedFormat.Attribute("hasHeader").Value);
            format.LineDelimiter = TokenFactory.xmlToChar(delimitedFormat.Attribute("lineDelimiter").Value);
            format.FieldDelimiter = TokenFactory.xmlToChar(delimitedFormat.Attribute("fieldDelimiter").Value);
            format.TextQualifier = TokenFactory.xmlToChar(delimitedFormat.Attribute("textQualifier").Value);

            CDEFactory factory = new CDEFactory();

            // Descendants yields "element" nodes in document order, and that order becomes column
            // order through addElement.
            var cdes = from cde in delimitedFormat.Element("elements").Descendants("element")
                       select cde;
            ICDE icde;
            foreach (XElement cde in cdes)
            {
                icde = factory.makeCDE(cde.Attribute("name").Value);
                icde.setRep(cde.Attribute("rep").Value);
                icde.Label = cde.Attribute("label").Value;
                icde.ID = cde.Attribute("id").Value;
                format.addElement(icde);
            }

            return format;
        }
        public void addElement(ICDE element)
        {
            this.cdes.Add(element);
        }
        public void setElement(int ndx, ICDE element)
        {
            this.cdes[ndx] = element;
        }
        public void clearElements()
        {
            this.cdes.Clear();
        }

        public void discoverElements(IList<string> sampleLineCols, IList<string> labels)
        {
            // Sample values and labels are paired by index, so the two lists must be the same
            // length.
            if (sampleLineCols.Count != labels.Count)
            {
                throw new Exception("The number of columns and labels must be equal");
            }
            CDEFactory factory = new CDEFactory();
            // These four probes are made once and reused only to test the samples. The elements
            // kept are made separately by Factory.makeCDE.
            ICDE dtb = factory.makeCDE("DateTime");
            ICDE time = factory.makeCDE("Time");
            ICDE date = factory.makeCDE("Date");
            ICDE deci = factory.makeCDE("Decimal");

            // The list is cleared first, so the result has exactly one element per sample column.
            this.cdes.Clear();
            ICDE icde;

            for (int ndx = 0; ndx < sampleLineCols.Count; ndx++)
            {
                string str = sampleLineCols[ndx];

                // The first probe that accepts the sample decides the type, tried as Time, Date,
                // DateTime, then Decimal. A value none accepts becomes String.
                if (time.tryParse(str))
                {
                    icde = Belsarel.IElements.Factory.makeCDE("Time", null);
                }
                else if (date.tryParse(str))
                {
                    icde = Belsarel.IElements.Factory.makeCDE("Date", null);
                }
                else if (dtb.tryParse(str))
                {
                    icde = Belsarel.IElements.Factory.makeCDE("DateTime", null);
                }
                else if (deci.tryParse(str))
                {
                    icde = Belsarel.IElements.Factory.makeCDE("Decimal", null);
                }
                else
                {
                    icde = Belsarel.IElements.Factory.makeCDE("String", null);
                }
                icde.Label = labels[ndx];
                this.cdes.Add(icde);
            }
        }
        public IEnumerable<string> getDistinctCDENames()
        {
            // Gives one entry per element name, kept in the order it first appears.
            return this.cdes.Select(ICDE => ICDE.Name).Distinct();
        }
        public void setReps(Dictionary<string, string> reps)
        {
            string rep;
            foreach (ICDE cde in this.cdes)
            {
                // Reps are keyed by element name, so every element of one type gets the same rep.
                // Elements whose name has no key keep the rep they had.
                if (reps.TryGetValue(cde.Name, out rep))
                {
                    cde.setRep(rep);
                }
            }
        }
    }
}

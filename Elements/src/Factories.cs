/*
 * Turns names into new objects. CDEFactory keeps one maker per element name and calls it on every
 * request, so each call hands back a fresh element. FormatFactory reads the type attribute of the
 * format XML's root and passes the whole text to the matching class's fromXml.
 */
namespace Elements
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Belsarel.IElements;

    public class CDEFactory : ICDEFactory
    {
        /// <summary>
        /// Sorted by name, so CDENames, CDEs and CDEDictionary all list the elements in the same
        /// order.
        /// </summary>
        private static readonly SortedDictionary<string, Func<ICDE>> makers = new SortedDictionary<string, Func<ICDE>>
        {
            { "Date", () => new Date() },
            { "DateTime", () => new DateTimeElement() },
            { "Decimal", () => new DecimalNumber() },
            { "Gender", () => new Gender() },
            { "PhysicianNPI", () => new PhysicianNPI() },
            { "String", () => new StringElement() },
            { "Time", () => new Time() },
            { "ZipCode", () => new ZipCode() },
        };

        public IEnumerable<string> CDENames { get { return makers.Keys; } }

        /// <summary>
        /// Lazy: each enumeration calls every maker again, so two passes give different instances.
        /// </summary>
        public IEnumerable<ICDE> CDEs { get { return makers.Values.Select(make => make()); } }

        public SortedDictionary<string, ICDE> CDEDictionary
        {
            // Builds a new instance of every element each time the property is read.
            get { return new SortedDictionary<string, ICDE>(makers.ToDictionary(x => x.Key, x => x.Value())); }
        }

        public ICDE makeCDE(string name)
        {
            Func<ICDE> make;
            if (!makers.TryGetValue(name, out make))
            {
                // Lookup is case-sensitive, so "date" is not found and lands here.
                throw new Exception(string.Format("Unknown element type \"{0}\".", name));
            }
            return make();
        }
    }

    public class FormatFactory : IFormatFactory
    {
        public IFormat make(string formatXml)
        {
            // If the root is not named format or has no type attribute, the chained calls throw a
            // NullReferenceException instead of the message below.
            string type = XDocument.Parse(formatXml).Element("format").Attribute("type").Value;
            switch (type)
            {
                case "delimited":
                    return DelimitedFormat.fromXml(formatXml);
                case "fixedWidth":
                    return FixedWidthFormat.fromXml(formatXml);
                default:
                    throw new Exception(string.Format("Unknown format type \"{0}\".", type));
            }
        }

        public IFormat make(FormatType formatType)
        {
            // From an enum value only a delimited format can be made; any other type throws.
            switch (formatType)
            {
                case FormatType.delimited:
                    return new DelimitedFormat();
                default:
                    throw new Exception(string.Format("Unknown format type \"{0}\".", formatType));
            }
        }
    }
}

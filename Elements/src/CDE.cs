namespace Elements
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Text.RegularExpressions;
    using System.Xml;

    using Belsarel.IElements;

    /// <summary>
    /// Base of every element: a list of accepted layouts (patterns from Patterns.resx, each with the
    /// method that reads its groups), a list of representations to write the value in, and the
    /// state and counts of the values standardized so far.
    /// </summary>
    public abstract class CDE : ICDE
    {
        /// <summary>
        /// Rep name → formatter, kept in the order added.
        /// </summary>
        protected class RepTable : List<KeyValuePair<string, Func<string>>>
        {
            public void Add(string name, Func<string> fcn)
            {
                Add(new KeyValuePair<string, Func<string>>(name, fcn));
            }
        }

        private static readonly ResourceManager patterns = new ResourceManager("Elements.Patterns", typeof(CDE).Assembly);

        protected Match match;
        protected RepTable reps = new RepTable();
        protected HashSet<string> d = new HashSet<string>();
        private List<Func<string, bool>> matchers = new List<Func<string, bool>>();
        private Dictionary<RepPreset, string> presets = new Dictionary<RepPreset, string>();
        private Dictionary<CDEState, int> counts = new Dictionary<CDEState, int>();
        private string rep;
        private string dbPath;

        protected CDE()
        {
            ID = Guid.NewGuid().ToString();
            Label = "";
        }

        protected string grp(int n)
        {
            return match.Groups[n].Value;
        }

        protected void addMatch(ref Regex r, Func<string, bool> fcn, string name)
        {
            if (r == null)
            {
                r = new Regex(patterns.GetString(name), RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }
            matchers.Add(fcn);
        }

        protected void definePresetRep(RepPreset preset, string repName)
        {
            presets[preset] = repName;
        }

        /// <summary>
        /// The path of a lookup list, one entry a line; setting it loads the list into d.
        /// </summary>
        protected string db
        {
            get { return dbPath; }
            set
            {
                dbPath = value;
                // The list is found beside the element library, wherever the program was started from.
                d = new HashSet<string>(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), value.Replace('\\', Path.DirectorySeparatorChar)))
                    .Select(x => x.Trim()).Where(x => x.Length > 0));
            }
        }

        public virtual string Name { get { return GetType().Name; } }
        public string ID { get; set; }
        public string Label { get; set; }
        public IEnumerable<string> AllReps { get { return reps.Select(x => x.Key); } }
        public CDEState State { get; private set; }
        public virtual bool IsNumeric { get { return false; } }
        public virtual bool IsDateTime { get { return false; } }

        /// <summary>
        /// The parsed value of the last value accepted, for the statistics.
        /// </summary>
        internal virtual double numericValue { get { return 0; } }
        internal virtual DateTime dateTimeValue { get { return DateTime.MinValue; } }

        public int getCount(CDEState x)
        {
            int n;
            counts.TryGetValue(x, out n);
            return n;
        }

        public string getRep()
        {
            if (rep == null)
            {
                rep = presets.ContainsKey(RepPreset.medium) ? presets[RepPreset.medium] : reps[0].Key;
            }
            return rep;
        }

        public void setRep(string repName)
        {
            if (!reps.Any(x => x.Key == repName))
            {
                throw new Exception(string.Format("Element {0} has no representation \"{1}\".", Name, repName));
            }
            rep = repName;
        }

        /// <summary>
        /// An element with no rep for the preset keeps its current rep.
        /// </summary>
        public void setRep(RepPreset repPreset)
        {
            string repName;
            if (presets.TryGetValue(repPreset, out repName))
            {
                rep = repName;
            }
        }

        public bool tryParse(string s)
        {
            return matchers.Any(m => m(s));
        }

        public string standardize(string s)
        {
            string result = "";
            if (string.IsNullOrWhiteSpace(s))
            {
                State = CDEState.empty;
            }
            else if (!tryParse(s))
            {
                State = CDEState.invalid;
            }
            else
            {
                string repName = getRep();
                result = reps.First(x => x.Key == repName).Value();
                State = CDEState.ok;
            }
            counts[State] = getCount(State) + 1;
            return result;
        }

        /// <summary>
        /// True when the last value standardized was accepted.
        /// </summary>
        public bool validate()
        {
            return State == CDEState.ok;
        }

        public void writeXmlElement(XmlWriter writer)
        {
            writer.WriteStartElement("element");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("rep", getRep());
            writer.WriteAttributeString("label", Label);
            writer.WriteAttributeString("id", ID);
            writer.WriteEndElement();
        }
    }
}

/*
 * Keeps the rows of a DataTable in step with a dictionary. update drops the row for any key that
 * is gone and adds a row for each new key. It then has every value write its columns into its row,
 * with m_dataRows mapping each key to the row it owns.
 */
using System.Collections.Generic;
using System.Data;

namespace Belsarel.Utilities
{
    public class UpdatingDataTable<Key> : DataTable
    {
        private Dictionary<Key, DataRow> m_dataRows;

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdatingDataTable()
        {
            m_dataRows = new Dictionary<Key,DataRow>();
        }

        public void update(Dictionary<Key, UpdatingDataTableObject> dict)
        {
            //remove any rows not in the dict
            List<Key> toRemove = new List<Key>();
            // Keys to drop are collected first because removing from m_dataRows while enumerating
            // its keys would throw.
            foreach (Key c in m_dataRows.Keys)
            {
                if (!dict.ContainsKey(c))
                {
                    toRemove.Add(c);
                }
            }
            foreach (Key c in toRemove)
            {
                this.Rows.Remove(m_dataRows[c]);
                m_dataRows.Remove(c);
            }
            //add
            foreach (KeyValuePair<Key, UpdatingDataTableObject> pair in dict)
            {                
                DataRow existingRow;
                if (!m_dataRows.TryGetValue(pair.Key, out existingRow))
                {
                    existingRow = this.NewRow();
                    m_dataRows.Add(pair.Key, existingRow);
                    this.Rows.Add(existingRow);
                }
                // Every row, new or old, is rewritten on each call; columns a value does not set
                // keep their previous contents in existing rows.
                pair.Value.updateRow(m_dataRows[pair.Key]);
            }
        }
    }

    /// <summary>
    /// Inherit to make your own type of data
    /// </summary>
    public abstract class UpdatingDataTableObject
    {
        public abstract void updateRow(DataRow row);
    }
}

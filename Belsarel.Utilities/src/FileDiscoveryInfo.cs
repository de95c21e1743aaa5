/*
 * Holds what was learned from probing a delimited text file: its delimiter and text qualifier, the
 * split first line, a split sample data line, and whether the first line is a header. The
 * constructor turns these into one label per column.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Belsarel.Utilities
{
    public class FileDiscoveryInfo{
        public string file {get; private set;}
        public char delimiter {get; private set;}
        public char qualifier {get; private set;}
        public List<string> firstLineCols {get; private set;}  //unknown if this row is column labels here
        public List<string> sampleLineCols {get; private set;} //known to be data (not column labels)
        public List<string> colLabels {get; private set;}
        public bool hasHeaderRow {get; private set;} //true if discovery found a proper comma separated header row

        public FileDiscoveryInfo(string file,
                                 char delimiter,
                                 char qualifier,
                                 List<string> firstLineCols,
                                 List<string> sampleLineCols,
                                 bool hasHeaderRow){
            this.file = file; this.delimiter = delimiter; this.qualifier = qualifier;
            this.firstLineCols = firstLineCols; 
            this.sampleLineCols = sampleLineCols; this.hasHeaderRow = hasHeaderRow;

            // Header names are used only when their count matches the sample row. Otherwise labels
            // are numbered from zero with digit grouping, such as Col 0.
            if (hasHeaderRow && firstLineCols.Count == sampleLineCols.Count){
                colLabels = firstLineCols;
            }else{
                colLabels = new List<string>();
                for(int i=0; i<sampleLineCols.Count; i++){
                    colLabels.Add(String.Format("Col {0:#,0}", i));
                }
            }
        }
    }
}

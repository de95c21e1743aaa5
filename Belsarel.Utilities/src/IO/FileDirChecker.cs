/*
 * Checks a list of labelled file and directory paths and turns every problem into one line of
 * user-facing text. addFileToCheck and addDirToCheck queue entries in m_list; checkWithDialog and
 * checkWithMsg then run check on each entry in the order added and join the messages. An empty
 * path asks the user to supply it, a file must exist and open for reading, and a directory must
 * exist. Nothing is cached, so every call repeats the checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Belsarel.Utilities.IO
{
    public partial class FileDirChecker
    {
        private List<unit> m_list;

        /// <summary>
        /// Returns an empty string when the entry passes, or one newline-terminated message; only
        /// the first problem found for the entry is reported.
        /// </summary>
        private string check(unit u)
        {
            string res = "";

            if (u.checkingString.Length == 0)
            {
                res = string.Format("Please specify the {0}.\n", u.label);                
            }
            else
            {
                switch (u.type)
                {
                    case types.file:                   
                        // Existence is tested before opening, so a missing file gets the not-found
                        // message rather than the in-use one.
                        if (!File.Exists(u.checkingString))
                        {
                            res = string.Format("Could not find {0} \"{1}\".\n", u.label, Path.GetFileName(u.checkingString));
                        }
                        else if (!fileOpens(u.checkingString))
                        {
                            res = string.Format("Could not open {0}. Please make sure that it is not in use by another program.\n", u.label, Path.GetFileName(u.checkingString));
                        }
                        break;

                    case types.dir:
                        if (!Directory.Exists(u.checkingString))
                        {
                            res = string.Format("Could not find {0} \"{1}\".\n", u.label, u.checkingString);
                        }
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// All messages go into one box titled Error, shown only when at least one entry failed;
        /// the return value tells the caller whether to go on.
        /// </summary>
        public bool checkWithDialog()
        {
            bool success = true;
            string msg = "";
            foreach (unit u in m_list)
            {
                msg += check(u);
            }
            if (msg.Length > 0)
            {                
                MessageBox.Show(msg, "Error");
                success = false;
            }
            
            return success;
        }

        /// <summary>
        /// Probes read access by opening the file and closing it at once; any exception while
        /// opening counts as failure.
        /// </summary>
        private bool fileOpens(string filename)
        {
            bool result = true;
            FileStream fileToOpen = null;
            try
            {
                fileToOpen = File.Open(filename, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                result = false;
            }
            if (fileToOpen != null) { fileToOpen.Close(); }
 
            return result;
        }

        public bool checkWithMsg(out string msg)
        {
            msg = "";
            foreach(unit u in m_list)
            {
                msg += check(u);
            }
            if (msg.Length>0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null arguments become empty strings so check can read Length without a null test; a null
        /// filename then produces the please-specify message.
        /// </summary>
        public void addFileToCheck(string label, string filename)
        {
            unit u = new unit();
            if (label == null)
            {
                u.label = "";
            }
            else
            {
                u.label = label;
            }
            if (filename == null)
            {
                u.checkingString = "";
            }
            else
            {
                u.checkingString = filename;
            }
            u.type = types.file;
            m_list.Add(u);
        }

        public void addDirToCheck(string label, string dir)
        {
            unit u = new unit();
            if (label == null)
            {
                u.label = "";
            }
            else
            {
                u.label = label;
            }
            if (dir == null)
            {
                u.checkingString = "";
            }
            else
            {
                u.checkingString = dir;
            }
            u.type = types.dir;
            m_list.Add(u);
        }
        
        public FileDirChecker()
        {
            m_list = new List<unit>();
        }

        private enum types
        {
            file,
            dir
        }

        private struct unit
        {
            public string label;
            public string checkingString;
            public types type;
        }
    }
}

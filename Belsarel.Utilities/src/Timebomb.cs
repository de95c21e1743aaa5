/*
 * Enforces a trial period per user account and per version. A record of first run, last run and an
 * expired flag is stored through BinaryRegistry under a current-user key named from the
 * application ID, with the version ID as value name. check creates the record on first use. It
 * returns false if the record is marked expired, the period since first run has passed, or the
 * clock reads earlier than the last accepted run.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Belsarel.Utilities.Binary;

namespace Belsarel.Utilities
{	
	public class Timebomb
	{
		private TimeSpan m_period;
		private string m_versionID;
		private string m_applicationID;
		private string m_registryLocation;

	    public Timebomb(TimeSpan period, string applicationID, string versionID)
		{		
			m_period = period;			
			m_versionID = versionID;
            m_applicationID = applicationID;
            m_registryLocation = string.Format("Software\\Alrevan\\{0}", applicationID);
		}

        public bool check()
        {
            bool valid = true;
            // Opened writable because the entry is written back on first run, on expiry and on
            // every accepted run.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(m_registryLocation, true);
            if (key == null)//then create it
            {
                key = Registry.CurrentUser.CreateSubKey(m_registryLocation);
            }
            TimebombRegistryEntry entry = (TimebombRegistryEntry)BinaryRegistry.getVal(key, m_versionID);
            // First run of this version on this account: record start and last-run time so the
            // period counts from now.
            if (entry == null)
            {
                TimebombRegistryEntry newEntry = new TimebombRegistryEntry();                
                newEntry.firstRun = DateTime.UtcNow;
                newEntry.lastRun = newEntry.firstRun;
                newEntry.expired = false;
                BinaryRegistry.setVal(key, m_versionID, newEntry);
                entry = newEntry;
            }
            
            if (entry.expired)
            {
                valid = false;
            }
            else if (DateTime.UtcNow - entry.firstRun > m_period)//expiry
            {
                valid = false;
                // Expiry is stored, so later runs fail at the expired test even if the clock is
                // set back: with a 30-day period, a run 31 days after the first sets the flag.
                entry.expired = true;
                BinaryRegistry.setVal(key, m_versionID, entry);
            }
            else if (DateTime.UtcNow < entry.lastRun) //earlier date used to fool the bomb
            {
                // Rejecting here leaves lastRun unchanged, so runs keep failing until the clock
                // passes the last accepted run again.
                valid = false;
            }
            else
            {
                entry.lastRun = DateTime.UtcNow;
                BinaryRegistry.setVal(key, m_versionID, entry);
                valid = true;
            }
            return valid;
        }		
	}

    [Serializable]
    class TimebombRegistryEntry
    {
        public DateTime firstRun;
        public DateTime lastRun;
        public bool expired;
    }
}

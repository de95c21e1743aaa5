/*
 * Decides whether this machine is activated, still in its trial or expired, and asks for an
 * activation code once the trial is over. check compares the stored per-user and machine-wide
 * codes with a code derived from the hardware machine ID. A stored value of "TrialPeriod" starts
 * the date check, which uses network time (or the local clock plus a set-back test) and an install
 * date read from HKLM. An expired trial opens ActivationForm with the same derivation, and a code
 * accepted there is handed back for the caller to store.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Runtime.CompilerServices;
using Belsarel.Utilities;
using Belsarel.Utilities.Misc;
using Belsarel.Utilities.WebTime;
using Microsoft.Win32;

namespace Belsarel.Licensing
{
    /// <summary>
    /// NEWLY_ACTIVATED means a code was just accepted in the dialog. CORRUPTED means the stored
    /// code is neither a matching code nor the trial marker.
    /// </summary>
    public enum TrialPeriodResult
    {
        NEWLY_ACTIVATED,
        ACTIVATED,
        TRIAL_PERIOD_ACTIVE,
        TRIAL_PERIOD_EXPIRED,
        CORRUPTED
    }

    [Serializable]
    public class TrialPeriod
    {
        string productName;
        string productVersion;
        string productAlias;
        string machineID;
        TimeSpan trialDuration;

        readonly string keyPath_installDate;
        readonly string keyName_installDate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrialPeriod(string productName, string productAlias, string productVersion, TimeSpan trialDuration)
        {
            this.productName = productName;
            this.productAlias = productAlias;
            this.productVersion = productVersion;
            this.trialDuration = trialDuration;

            // Where to read the install date: HKLM\SOFTWARE\Microsoft\Windows ADK\<productAlias>\<productVersion>
            keyPath_installDate = Path.Combine("SOFTWARE\\Microsoft\\Windows ADK", productAlias, productVersion);
            keyName_installDate = "InstallDate";

            // Compute machine ID
            machineID = Hardware.getMachineID();
        }

        /// <summary>
        /// Both stored codes must be non-null, because Equals is called on them. The global code is
        /// tested first. newActivationCode is set only for NEWLY_ACTIVATED.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrialPeriodResult check(string storedActivationCode, string storedGlobalActivationCode, out string newActivationCode)
        {
            newActivationCode = null;
            TrialPeriodResult retVal;

            // Compute machineID-based activation code
            string activationCode = activationCodeFromMachineID(machineID);

            if (storedGlobalActivationCode.Equals(activationCode))
            {
                // The local machine has been activated for all users
                retVal = TrialPeriodResult.ACTIVATED;
            }
            else if (storedActivationCode.Equals(activationCode))
            {
                // This machine has been activated
                retVal = TrialPeriodResult.ACTIVATED;
            }
            else if (storedActivationCode.Equals("TrialPeriod"))
            {
                // Query the Internet time protocol
                DateTime currentTime;
                try
                {
                    currentTime = NtpClient.GetNetworkTime();
                }
                catch
                {
                    // Reached when the network query throws. The local clock is checked against
                    // the event log, and DateTime.MaxValue makes the trial count as expired.
                    currentTime = DateTime.Now;

                    // If clock has been manipulated, set currentTime to someplace far into the future (max allowed time)
                    if (ClockManipulationDetector.DetectClockManipulation(currentTime))
                        currentTime = DateTime.MaxValue;
                }

                // Read install date (if it exists)
                DateTime installDate = readInstallDateFromRegistry();

                // Compute trial expiration date
                DateTime trialExpirationDate = installDate + trialDuration;

                // Decide
                if (currentTime > trialExpirationDate)
                {
                    string s;
                    // A missing install date reads as DateTime.MinValue, so the trial is treated
                    // as expired trialDuration after year 1. The dialog then opens with the
                    // expired message.
                    retVal = attemptToActivate(true, out s);
                    if (retVal == TrialPeriodResult.NEWLY_ACTIVATED)
                    {
                        newActivationCode = s;
                    }
                }
                else
                {
                    retVal = TrialPeriodResult.TRIAL_PERIOD_ACTIVE;
                }
            }
            else
            {
                // Any other stored value, including an empty string, lands here.
                retVal = TrialPeriodResult.CORRUPTED;
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrialPeriodResult attemptToActivate(bool showTrialPeriodExpiredMsg, out string activationCode)
        {
            // Launch form to input activation code
            TrialPeriodResult retVal;
            // Passes the same derivation that check uses, so the dialog accepts exactly the code
            // check later recognises.
            ActivationForm form = new ActivationForm(productName, productVersion, activationCodeFromMachineID, showTrialPeriodExpiredMsg);
            if (form.ShowDialog() == DialogResult.OK)
            {
                activationCode = form.ActivationCode;
                retVal = TrialPeriodResult.NEWLY_ACTIVATED;
                MessageBox.Show(string.Format("Thank you for activating this copy of {0}.", productName), "Activated",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                activationCode = null;
                retVal = TrialPeriodResult.TRIAL_PERIOD_EXPIRED;
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        DateTime readInstallDateFromRegistry()
        {
            // Stays MinValue when the key or value is absent, the value is not a string, parsing
            // fails (TryParse writes the default, MinValue) or registry access throws.
            DateTime retVal = DateTime.MinValue;
            try
            {
                using (RegistryKey keyInstallDate = Registry.LocalMachine.OpenSubKey(keyPath_installDate, false))
                {
                    if (keyInstallDate != null)
                    {
                        string s = keyInstallDate.GetValue(keyName_installDate) as string;
                        if (s != null)
                        {
                            DateTime.TryParse(s, out retVal);
                        }
                    }
                }
            }
            catch { }
            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string activationCodeFromMachineID(string machineID)
        {
            // Increment each character in machineID
            StringBuilder sb = new StringBuilder();
            // For example, "AB1" becomes "BC2" before hashing. The result depends only on the
            // machine ID, so the same machine always gets the same code.
            for (int i = 0; i < machineID.Length; i++)
            {
                char c = machineID[i];
                c++;
                sb.Append(c);
            }
            return StringFcns.MD5_hash(sb.ToString());
        }
    }
}

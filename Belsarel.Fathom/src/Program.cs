/*
 * Enables visual styles and builds a 30-day trial for this product and the running assembly's
 * version. It then checks the stored activation code and global code against it. A newly issued
 * code is saved to settings before the window opens. An existing activation or a running trial
 * opens the window directly, and any other result returns from Main without showing it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Belsarel.Licensing;

namespace Belsarel.Fathom
{
    static class Program
    {
        /// <summary>
        /// Checks the trial licence, then opens the main window; an expired trial or a corrupted
        /// code ends the program.
        /// </summary>
        [STAThread]
        internal static void Main()
        {
            Application.EnableVisualStyles();
            Settings settings = Settings.Default;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            TrialPeriod trial = new TrialPeriod("Belsarel Fathom", "Fathom", version, TimeSpan.FromDays(30));
            string newActivationCode;
            switch (trial.check(settings.activationCode, settings.globalActivationCode, out newActivationCode))
            {
                case TrialPeriodResult.NEWLY_ACTIVATED:
                    // Saved before Application.Run, so the code is kept even if the window later
                    // ends the program.
                    settings.activationCode = newActivationCode;
                    settings.Save();
                    Application.Run(new MainForm());
                    break;
                case TrialPeriodResult.ACTIVATED:
                case TrialPeriodResult.TRIAL_PERIOD_ACTIVE:
                    Application.Run(new MainForm());
                    break;
            }
        }
    }
}

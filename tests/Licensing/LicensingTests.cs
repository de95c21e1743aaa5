/*
 * Checks the trial-period gate and the activation dialog it can raise, driving Windows Forms
 * controls by name through the Ui helpers. A modal dialog blocks the calling test. A Forms timer
 * therefore does the clicking, since it ticks on the dialog's own message loop.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Belsarel.Licensing;
using Belsarel.Tests.Controls;
using Belsarel.Utilities;
using Xunit;

namespace Belsarel.Tests.Licensing
{
    public class TrialPeriodTests
    {
        /// <summary>
        /// A fresh 30-day trial for each test.
        /// </summary>
        static TrialPeriod Trial() { return new TrialPeriod("Fathom Test", "FathomTest", "1.0.0.0", TimeSpan.FromDays(30)); }

        [Fact]
        public void UnknownStoredCodeIsCorrupted()
        {
            // A stored value that check can't read gives CORRUPTED and leaves the out code null.
            Assert.Equal(TrialPeriodResult.CORRUPTED, Trial().check("not-a-code", "", out string code));
            Assert.Null(code);
        }

        [Fact]
        public void TrialWithoutInstallDateExpiresAndEscapeInTheDialogGivesNoCode()
        {
            bool escaped = false;
            var timer = new Timer { Interval = 100 };
            // Runs on the UI thread while check shows the activation dialog modally; ticks that
            // come before the dialog is open return early and wait for the next one.
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<ActivationForm>().FirstOrDefault();
                if (dlg == null) return;
                timer.Stop();
                TextBox box = Ui.Get<TextBox>(dlg, "tb_activationCode");
                // Feeds the code box a character message (0x102) carrying 27, the Escape
                // character, straight into its WndProc, then checks that the dialog cancelled. If
                // it did not, Cancel is clicked so that check returns instead of hanging.
                Ui.Call(box, "WndProc", Message.Create(box.Handle, 0x102, (IntPtr)27, IntPtr.Zero));
                escaped = dlg.DialogResult == DialogResult.Cancel;
                if (!escaped) Ui.Get<Button>(dlg, "button_Cancel").PerformClick();
            };
            timer.Start();
            // With an empty second argument, check finds no install date, reports expiry and shows
            // the dialog; the escape leaves the code null.
            Assert.Equal(TrialPeriodResult.TRIAL_PERIOD_EXPIRED, Trial().check("TrialPeriod", "", out string code));
            timer.Dispose();
            Assert.True(escaped);
            Assert.Null(code);
        }

        [Fact]
        public void NoClockManipulationWhenTheLogHasNothingLater()
        {
            Assert.False(ClockManipulationDetector.DetectClockManipulation(DateTime.Now));
        }
    }

    public class ActivationFormTests
    {
        /// <summary>
        /// Code generator passed to the form: K- followed by the ID's length, so a 16-character ID
        /// gives K-16.
        /// </summary>
        static string Code(string id) { return "K-" + id.Length; }

        [Fact]
        public void OkOnlyForTheRightCode()
        {
            var form = new ActivationForm("Fathom Test", "2.1", Code, false);
            form.Show();
            Application.DoEvents();
            Assert.Equal("Fathom Test", Ui.Get<TextBox>(form, "tb_productName").Text);
            Assert.Equal("2.1", Ui.Get<TextBox>(form, "tb_productVersion").Text);
            Assert.Equal(Hardware.getMachineID(), Ui.Get<TextBox>(form, "tb_machineID").Text);
            Label activation = Ui.Get<Label>(form, "msg_activation"), incorrect = Ui.Get<Label>(form, "msg_incorrectCode");
            Assert.DoesNotContain("expired", activation.Text);
            Button ok = Ui.Get<Button>(form, "button_OK");
            // OK starts disabled and stays so until the typed code matches the generator's code
            // for this machine's ID.
            Assert.False(ok.Enabled);

            TextBox code = Ui.Get<TextBox>(form, "tb_activationCode");
            code.Text = "wrong";
            Assert.False(ok.Enabled);
            Assert.True(incorrect.Visible);
            // Matching text enables OK and hides the incorrect-code label at once, without any
            // click.
            code.Text = Code(Hardware.getMachineID());
            Assert.True(ok.Enabled);
            Assert.False(incorrect.Visible);
            ok.PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.Equal(Code(Hardware.getMachineID()), form.ActivationCode);
        }

        [Fact]
        public void CancelClosesWithCancelAndExpiredTextWhenAsked()
        {
            // The final true makes the prompt mention expiry.
            var form = new ActivationForm("Fathom Test", "2.1", Code, true);
            form.Show();
            Application.DoEvents();
            Assert.Contains("expired", Ui.Get<Label>(form, "msg_activation").Text);
            Assert.NotNull(form.Icon);
            // ActivationCode stays null until OK is accepted.
            Assert.Null(form.ActivationCode);
            Ui.Get<Button>(form, "button_Cancel").PerformClick();
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
            Assert.False(form.Visible);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Belsarel.Jobs;

namespace Belsarel.Analytical_2
{
    public enum NewFileType
    {
        txt
    }

    /// <summary>
    /// Base of the modules: a Job with named inputs and outputs. The window sets the inputs (its
    /// own and the input dialog's), calls mapInputs and starts the job; when the job ends it calls
    /// mapOutputs and reads the outputs.
    /// </summary>
    public abstract class Module : Job
    {
        private Dictionary<string, object> inputs = new Dictionary<string, object>();
        private Dictionary<string, object> outputs = new Dictionary<string, object>();
        protected ModuleInputDlg inputDlg;
        protected StringBuilder localCopyOfOutput = new StringBuilder();

        protected Module()
        {
            definePorts();
        }

        protected abstract void definePorts();
        public abstract void mapInputs();
        public abstract void mapOutputs();

        protected void defineInput(string name)
        {
            inputs[name] = null;
        }

        protected void defineOutput(string name)
        {
            outputs[name] = null;
        }

        protected object getInput(string name)
        {
            return inputs[name];
        }

        protected void setOutput(string name, object value)
        {
            outputs[name] = value;
        }

        public void setInput(string name, object value)
        {
            inputs[name] = value;
        }

        public object getOutput(string name)
        {
            return outputs[name];
        }

        /// <summary>
        /// Shows the module's input dialog; on OK its parameters become inputs.
        /// </summary>
        public bool showInputDlg(IWin32Window owner)
        {
            if (inputDlg.ShowDialog(owner) != DialogResult.OK)
            {
                return false;
            }
            foreach (KeyValuePair<string, object> param in inputDlg.getParams())
            {
                setInput(param.Key, param.Value);
            }
            return true;
        }

        /// <summary>
        /// Writes to the job's output and keeps a copy for the module's report.
        /// </summary>
        protected void output(string text)
        {
            comm.output(text);
            localCopyOfOutput.AppendLine(text);
        }

        /// <summary>
        /// A new empty file of the type in the temp folder. It stays after the run, for the
        /// caller to read.
        /// </summary>
        protected string createFile(NewFileType type)
        {
            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + "." + type);
            File.WriteAllText(path, "");
            return path;
        }

        /// <summary>
        /// The files createFile makes are the caller's to read, so a module keeps no temp files of
        /// its own to delete.
        /// </summary>
        protected void deleteTempFiles()
        {
        }
    }

    /// <summary>
    /// Base of the modules' input dialogs: OK and Cancel buttons, which the dialogs place and
    /// handle, and the parameters the dialog collected.
    /// </summary>
    public class ModuleInputDlg : Form
    {
        protected Button bOK;
        protected Button bCancel;

        public ModuleInputDlg()
        {
            bOK = new Button { Name = "bOK", Text = "OK", TabIndex = 100 };
            bCancel = new Button { Name = "bCancel", Text = "Cancel", TabIndex = 101 };
            Controls.Add(bOK);
            Controls.Add(bCancel);
        }

        public virtual Dictionary<string, object> getParams()
        {
            return new Dictionary<string, object>();
        }
    }
}

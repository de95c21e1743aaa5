using System;
using System.Reflection;
using System.Windows.Forms;

namespace Belsarel.Tests.Controls
{
    static class Ui
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Any).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == method && m.GetParameters().Length == args.Length)
                        return m.Invoke(o, args);
                }
            }
            throw new MissingMethodException(o.GetType().Name, method);
        }

        /// <summary>
        /// Shows the control on a form of its own, as a host window would.
        /// </summary>
        public static Form Host(Control c, int width, int height)
        {
            var form = new Form { Width = width + 40, Height = height + 60 };
            c.SetBounds(0, 0, width, height);
            form.Controls.Add(c);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the action while a timer closes any message box it opens; gives the boxes' texts.
        /// </summary>
        public static System.Collections.Generic.List<string> DismissingMessageBoxes(Action action)
        {
            var texts = new System.Collections.Generic.List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (!f.GetType().Name.Contains("MessageBox")) continue;
                    foreach (Control c in f.Controls) if (c.Text.Length > 0 && !(c is Button)) texts.Add(c.Text);
                    texts.Add(f.Text);
                    f.Close();
                }
            };
            timer.Start();
            try { action(); } finally { timer.Dispose(); }
            return texts;
        }

        /// <summary>
        /// Clicks the control at the point with the left button.
        /// </summary>
        public static void Click(Control c, int x, int y)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Call(c, "OnMouseDown", e);
            Call(c, "OnMouseUp", e);
            Application.DoEvents();
        }

        /// <summary>
        /// Types text into an auto-complete box's text box, then presses the keys.
        /// </summary>
        public static void Type(Control autoCompleteBox, string text, params Keys[] keys)
        {
            TextBox input = Get<TextBox>(autoCompleteBox, "input");
            if (text != null) input.Text = text;
            foreach (Keys k in keys) Call(input, "OnKeyDown", new KeyEventArgs(k));
        }
    }
}

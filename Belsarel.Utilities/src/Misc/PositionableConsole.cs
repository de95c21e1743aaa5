/*
 * Fetches the console window handle once, through GetConsoleWindow in the static constructor, and
 * shares it in protected MyConsole with every instance and derived class, alongside the imported
 * SetWindowPos.
 */
using System;

namespace Belsarel.Utilities.Misc
{
    public class PositionableConsole
    {
        /// <summary>
        /// Win32 flag for SetWindowPos that keeps the window's current size, so only its position
        /// changes.
        /// </summary>
        protected const int SWP_NOSIZE = 0x0001;
        protected static IntPtr MyConsole;
        #region -- Dll Imports -------------------------------

        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint = "GetConsoleWindow", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);
        #endregion -------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PositionableConsole()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static PositionableConsole()
        {
            MyConsole = GetConsoleWindow();
        }

    }
}

using System;

namespace Belsarel.Utilities.Misc
{
    public static class Assembly
    {
        public static string CallingAssemblyVersion
        {
            get
            {
                // Gives the version of the assembly holding this code, not of its caller.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string EntryAssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }
    }
}

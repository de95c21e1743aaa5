/*
 * Reads, through reflection, the version string of either the assembly that called in or the
 * process's entry assembly.
 */
using System;

namespace Belsarel.Utilities.Misc
{
    public static class Assembly
    {
        public static string CallingAssemblyVersion
        {
            // If this getter were inlined into its caller, GetCallingAssembly would report the
            // caller's caller instead.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();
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

/*
 * Finds the repository root by climbing upward from the current working directory, then exposes
 * fixed paths to its standard subfolders as read-only static properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Belsarel.Utilities.Misc
{
    public static class Repository
    {
        public static string Root { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Applications { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Binaries { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Custom { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Libraries { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Misc { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public static string Services { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Repository()
        {
            Root = Directory.GetCurrentDirectory();

            while(true)
            {
                var folders = Directory.GetDirectories(Root);
                // Reduces full paths to bare folder names so the Contains checks compare names
                // only.
                for(int i = 0; i < folders.Length; i++) folders[i] = Path.GetFileName(folders[i]);
                // Only these three folders identify the root; the nearest directory holding all of
                // them wins, starting with the working directory itself.
                if(folders.Contains("Applications") && folders.Contains("Binaries") && folders.Contains("Custom")) break;

                Root = Directory.GetParent(Root).FullName;
            }

            Applications    = Path.Combine(Root, "Applications");
            Binaries        = Path.Combine(Root, "Binaries");
            Custom          = Path.Combine(Root, "Custom");
            // Libraries, Misc and Services are combined from Root without checking that they
            // exist.
            Libraries       = Path.Combine(Root, "Libraries");
            Misc            = Path.Combine(Root, "Misc");
            Services        = Path.Combine(Root, "Services");
        }
    }
}

/*
 * Finds the newest versioned element library beside this assembly. The nested AssemblyVersion
 * parses major and minor numbers out of file names and orders them numerically. getLatestAssembly
 * keeps the matching files in a list sorted by that order and returns the path of the last,
 * highest one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace Belsarel.IElements {
	public static class Util {
		/// <summary>
		/// Versions compare major first, then minor, both as integers, so 1.10 ranks above 1.9 and
		/// 2.0 above both.
		/// </summary>
		private class AssemblyVersion : IComparable<AssemblyVersion> {
			private static Regex rxAssemblyVersion;
			private int majorVersion;
			private int minorVersion;
			private int majorVer { get { return majorVersion; } set { majorVersion = value; } }
			private int minorVer { get { return minorVersion; } set { minorVersion = value; } }
			public AssemblyVersion(int major, int minor) {
				this.majorVer = major;
				this.minorVer = minor;
			}
			static AssemblyVersion() {
				// Matches names ending in Elements_<major>.<minor>.dll; the $ anchor rejects names
				// such as Elements_1.2.dll.bak that the wider directory pattern lets through.
				rxAssemblyVersion = new Regex(@"Elements_(\d+)\.(\d+)\.dll$");
			}
			public static bool TryParseFileName(string path, out AssemblyVersion result) {
				Match match = rxAssemblyVersion.Match(path);
				if (match.Success) {
					int major = int.Parse(match.Groups[1].Value);
					int minor = int.Parse(match.Groups[2].Value);
					result = new AssemblyVersion(major, minor);
					return true;
				}
				else {
					result = null;
					return false;
				}
			}
			public int CompareTo(AssemblyVersion another) {
				if (majorVer > another.majorVer) {
					return 1;
				} else if (majorVer < another.majorVer) {
					return -1;
				} else if (minorVer > another.minorVer) {
					return 1;
				} else if (minorVer < another.minorVer) {
					return -1;
				}
				return 0;
			}
		}
		/// <summary>
		/// Rescans the directory on every read. If no file matches the version pattern, Last throws
		/// InvalidOperationException.
		/// </summary>
		public static string getLatestAssembly {
			get {
				SortedList<AssemblyVersion, string> verSortedListElements = new SortedList<AssemblyVersion, string>();
				// The element library lies beside this assembly, wherever the program was started from.
				string appPath = Path.GetDirectoryName(typeof(Util).Assembly.Location);
				string[] elementFiles = Directory.GetFiles(appPath, "Elements_*", SearchOption.TopDirectoryOnly);
				AssemblyVersion verExtracted;
				foreach (string elementFile in elementFiles) {
					if (AssemblyVersion.TryParseFileName(elementFile, out verExtracted)) {
						// The indexer overwrites rather than throws when two files parse to the
						// same version, e.g. Elements_1.02.dll and Elements_1.2.dll, keeping
						// whichever GetFiles listed later.
						verSortedListElements[verExtracted] = elementFile;
					}
				}
				
				return verSortedListElements.Values.Last();
			}
		}
	}
}

/*
 * Loads element libraries by path at run time and creates CDE factories, format factories and CDE
 * statistics objects from them through reflection, by fixed class name. Each public method
 * resolves its assembly argument through checkAssemblyPath, which falls back to the newest
 * versioned library beside this assembly when none is given. getInstance then loads the assembly,
 * or reuses it from a locked cache, and instantiates the class. The XML form of makeFormat first
 * reads the assembly name stored in the format's own XML, so the format is rebuilt by the library
 * it names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;



namespace Belsarel.IElements {
	public static class Factory {
		#region Member Variables
		/// <summary>
		/// Assemblies already loaded, keyed by resolved full path and guarded by
		/// objDictAssembliesLocker, so each path is loaded once across threads.
		/// </summary>
		private static Dictionary<string, Assembly> dictAssemblies;
		private static object objDictAssembliesLocker;
		#endregion

		#region Constant Strings
		/// <summary>
		/// Fully qualified type names looked up in the loaded library; each needs a public
		/// parameterless constructor for Activator.CreateInstance.
		/// </summary>
		private static string FORMAT_FACTORY;
		private static string CDE_FACTORY;
		private static string CDE_STATISTICS;
		#endregion

        #region Constructor
		static Factory() {
			dictAssemblies = new Dictionary<string, Assembly>();
			objDictAssembliesLocker = new object();
			FORMAT_FACTORY = "Elements.FormatFactory";
			CDE_FACTORY = "Elements.CDEFactory";
			CDE_STATISTICS = "Elements.CDEStatistics";
		}
		#endregion
		#region Cascade Methods to Element and Format Factories

		#region Private CDE Methods
		private static ICDEFactory getCDEFactory(string assemblyPath) {
			assemblyPath = checkAssemblyPath(assemblyPath);
			return (ICDEFactory) getInstance(CDE_FACTORY, assemblyPath);
		}
		#endregion

		#region Public CDE Methods
		/// <summary>
		/// A new factory instance is created on every call; only the loaded assembly is cached.
		/// </summary>
		public static ICDE makeCDE(string name, string assembly=null) {
			ICDEFactory cdeFactory = getCDEFactory(assembly);
			return cdeFactory.makeCDE(name);
		}
		public static IEnumerable<string> getCDENames(string assembly=null) {
			ICDEFactory cdeFactory = getCDEFactory(assembly);
			return cdeFactory.CDENames;
		}
		public static SortedDictionary<string, ICDE> getCDEDictionary(string assembly=null) {
			ICDEFactory cdeFactory = getCDEFactory(checkAssemblyPath(assembly));
			return cdeFactory.CDEDictionary;
		}
		#endregion

		#region Private Format Factories
		private static IFormatFactory getFormatFactory(string assemblyPath) {
			assemblyPath = checkAssemblyPath(assemblyPath);
			return (IFormatFactory) getInstance(FORMAT_FACTORY, assemblyPath);
		}
		#endregion

		#region Public Format Factories
		/// <summary>
		/// With no assembly attribute in the XML the name is null, and the newest library is used.
		/// </summary>
		public static IFormat makeFormat(string formatXml) {
			string assemblyPath = getAssemblyFromFormatXml(formatXml);
			IFormatFactory formatFactory = getFormatFactory(assemblyPath);
			return formatFactory.make(formatXml);
		}
		public static IFormat makeFormat(FormatType formatType, string assembly=null) {
			IFormatFactory formatFactory = getFormatFactory(assembly);
			return formatFactory.make(formatType);
		}
		#endregion
		#endregion

		public static ICDEStatistics makeCDEStatistics(string assembly=null) {
			assembly = checkAssemblyPath(assembly);
			object instance = getInstance(CDE_STATISTICS, assembly);
			return (ICDEStatistics) instance;
		}

		#region Private Methods
		/// <summary>
		/// checkAssemblyPath may run twice on one path; Path.Combine returns an already absolute
		/// path unchanged, so the result stays the same.
		/// </summary>
		private static object getInstance(string fullClassType, string assemblyPath = null) {
			Assembly dynamicAssembly = loadAssembly(checkAssemblyPath(assemblyPath));
			Type type = dynamicAssembly.GetType(fullClassType);
			return System.Activator.CreateInstance(type);
		}
		private static Assembly loadAssembly(string assemblyPath) {
			Assembly dynamicAssembly = null;
			lock (objDictAssembliesLocker) {
				// Lookup and add share one lock, so two threads asking for the same path cannot
				// both load it and then collide on Add.
				if (!dictAssemblies.TryGetValue(assemblyPath, out dynamicAssembly)) {
					dynamicAssembly = Assembly.LoadFrom(assemblyPath);
					dictAssemblies.Add(assemblyPath, dynamicAssembly);
				}
			}
			return dynamicAssembly;
		}
		/// <summary>
		/// Non-empty names are taken relative to this assembly's folder, and an absolute path
		/// passes through Path.Combine unchanged. Null or empty picks the highest-versioned
		/// library, e.g. Elements_1.10.dll over Elements_1.9.dll.
		/// </summary>
		private static string checkAssemblyPath(string assemblyPath) {
			if (!string.IsNullOrEmpty(assemblyPath)) {
				// A bare file name, as a format saves it, lies beside this assembly.
				return Path.Combine(Path.GetDirectoryName(typeof(Factory).Assembly.Location), assemblyPath);
			} else {
				return Util.getLatestAssembly;
			}
		}
		/// <summary>
		/// Reads nodes in document order and stops at the first one named format. Returns its
		/// assembly attribute, or null when that attribute or element is absent.
		/// </summary>
		private static string getAssemblyFromFormatXml(string formatXml) {
			string assembly = null;
			using (XmlTextReader reader = new XmlTextReader(new StringReader(formatXml))) {
				// With no resolver set, external entities and DTDs named in the XML are not
				// fetched.
				reader.XmlResolver = null;
				while (reader.Read()) {
					if (reader.Name == "format") {
						assembly = reader.GetAttribute("assembly");
						break;
					}
				}
			}
			return assembly;
		}
		#endregion

		
	}
}

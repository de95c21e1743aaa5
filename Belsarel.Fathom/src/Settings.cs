/*
 * Persists the program's settings through ApplicationSettingsBase, with one process-wide instance
 * reached through Default. Each property reads or writes the base indexer under its own name, and
 * the DefaultSettingValueAttribute text is used until a stored value exists. User-scoped
 * properties have setters and belong to the current user, while the two application-scoped ones
 * are read-only. Before each save, the constructor's handler writes every user-scoped value back
 * onto itself, so properties the process never set are still saved with real values.
 */
namespace Belsarel.Fathom
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Built once by the static initializer; Synchronized returns a thread-safe wrapper, so
        /// every caller of Default shares one set of values and one save.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Mono's provider saves each user setting that this process did not assign as empty, so
        /// every user-scoped setting is given its own value before a save.
        /// </summary>
        public Settings()
        {
            // Attached in the constructor, so the instance wrapped by Synchronized has it too. The
            // handler leaves e.Cancel alone, so the save always goes ahead after it.
            SettingsSaving += (sender, e) =>
            {
                foreach (global::System.Configuration.SettingsProperty property in Properties)
                {
                    // The attribute lookup is null for application-scoped properties such as
                    // globalActivationCode and maxMemory, so only user-scoped ones are reassigned.
                    if (property.Attributes[typeof(global::System.Configuration.UserScopedSettingAttribute)] != null)
                    {
                        // Reading returns the stored value or, if there is none, the converted
                        // default; assigning it back counts as a set. For example, an untouched
                        // lastModule reads 0 from its default "0" and is then saved as 0. Each
                        // assignment also raises SettingChanging for that property.
                        this[property.Name] = this[property.Name];
                    }
                }
            };
        }

        /// <summary>
        /// The only instance this class creates; callers must use it rather than constructing
        /// another, or their values and saves would be separate.
        /// </summary>
        public static Settings Default
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sample Data.txt")]
        public string inputFile
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The indexer returns object, so the value is cast back to the declared string
                // type; until a value is stored, the result is the default "Sample Data.txt".
                return ((string)(this["inputFile"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["inputFile"] = value;
            }
        }

        /// <summary>
        /// The empty default makes the getter return an empty string, not null, until a value is
        /// assigned.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string outputFile
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["outputFile"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["outputFile"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int lastModule
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Unboxes the stored value; the default string "0" is converted to int by the
                // settings system before it reaches this cast.
                return ((int)(this["lastModule"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["lastModule"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lookupDir
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["lookupDir"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["lookupDir"] = value;
            }
        }

        /// <summary>
        /// Starts with the same default text as globalActivationCode, but it is user-scoped, so
        /// each user can store their own value.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TrialPeriod")]
        public string activationCode
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["activationCode"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["activationCode"] = value;
            }
        }

        /// <summary>
        /// Application-scoped and without a setter, so this class cannot change it, and the save
        /// handler skips it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TrialPeriod")]
        public string globalActivationCode
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["globalActivationCode"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300000000")]
        public string maxMemory
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["maxMemory"]));
            }
        }

        /// <summary>
        /// Empty by default, like outputFile; the getter then returns an empty string.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string cleanser_outputFilename
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["cleanser_outputFilename"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["cleanser_outputFilename"] = value;
            }
        }

        /// <summary>
        /// The default is stored as the literal text written here; nothing in this class turns it
        /// into a different character.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&nbsp;")]
        public string cleanser_outputFieldDelimiter
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["cleanser_outputFieldDelimiter"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["cleanser_outputFieldDelimiter"] = value;
            }
        }

        /// <summary>
        /// Like the delimiter above, the default is the literal attribute text, returned unchanged
        /// until a value is stored.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&quot;")]
        public string cleanser_outputTextQualifier
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["cleanser_outputTextQualifier"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this["cleanser_outputTextQualifier"] = value;
            }
        }

        /// <summary>
        /// A user-scoped string whose default is a sentence rather than data; the save handler
        /// reassigns it like every other user-scoped property, so it is written on each save.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("used to force creating of user.config by writing")]
        public string dummy
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return ((string)(this["dummy"]));
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Like the other setters, this only changes the in-memory value; nothing is
                // persisted until the base class saves.
                this["dummy"] = value;
            }
        }
    }
}

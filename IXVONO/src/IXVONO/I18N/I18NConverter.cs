using System;
using IXVONO.I18N.Interfaces;
using IXVONO.I18N.Framework;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVONO.I18N
{
    /// <summary>
    /// The abstract base class for the following converters:
    /// <seealso cref="ResourceBoolToBrushConverter"/>
    /// <seealso cref="ResourceBoolToVisibilityConverter"/>
    /// <seealso cref="ResourceKeyToEnumTupleConverter"/>
    /// <seealso cref="ResourceKeyToFileNameConverter"/>
    /// <seealso cref="ResourceKeyToIconNameConverter"/>
    /// </summary>
    /// <remarks>
    /// One of the goals of this project is to make it easy to support data
    /// bindings that are entirely I18N localized.  Since external files (such as
    /// log files or images) are not compiled into the program, it is important to
    /// locate localizable resources using the same techniques that I18N uses in C#, 
    /// specifically to define a folder (directory) and support localized cultures.
    /// </remarks>
    public abstract class I18NConverter
    {
        /// <summary>
        /// As is standard for I18N, <see cref="DefaultCulture"/> should be the culture
        /// of the developer. It will only be used if the ResourceManager can't find
        /// any valid translations.
        /// </summary>
        public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
        /// <summary>
        /// As is standard for I18N, <see cref="DefaultNumFormat"/> should be the IFormat Provider for
        /// <see cref="DefaultCulture"/> to ensure that any data that is extracted should be presumed to
        /// be human-readable translatable text created by a developer and thus conforms to the developer's
        /// cultural behavior.  This <see cref="DefaultNumFormat"/> will only be used if the ResourceManager
        /// can't find any valid translations.
        /// </summary>
        public static readonly IFormatProvider DefaultNumFormat = DefaultCulture.NumberFormat;

        #region CONSTRUCTORS

        /// <summary>
        /// <para>
        /// I18N is all about translating human-readable text.  To store such text, you can use
        /// a base directory (folder) and a base name to set up a ResourceManager. 
        /// </para>
        /// </summary>
        /// <param name="baseDir">
        /// The directory will be used by <see cref="ResourceFile"/>s to open base 
        /// base name+".txt" file and any culture-specific .txt files.  (Note that these are all plain text files,
        /// so Windows will only be able to read them with Notepad or WordPad, and not with Word.)
        /// </param>
        /// <param name="baseName">
        /// This is usually the name of the executable, in which case, it should also be
        /// the same as the namespace being used.
        /// </param>
        protected I18NConverter(DirectoryInfo baseDir, string baseName)
        {
            BaseDir = baseDir;
            BaseName = baseName;
            // The full path of the directory is passed, so a relative DirectoryInfo is resolved at
            // construction, not when the files are opened later.
            ResourceManager = new ResourceManager(baseName, baseDir.FullName);
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// The directory that contains the ResourceManager that has all translated texts.
        /// </summary>
        internal DirectoryInfo BaseDir { get; }

        /// <summary>
        /// The name of the overall ResourceManager, the base for any culture-specific resources.
        /// </summary>
        /// <remarks>
        /// Because C# does not allow internal accessors within interfaces, this method
        /// is not found in <see cref="IResourceConverter"/>.  But none of the classes that
        /// implement that interface need this method.
        /// </remarks>
        internal string BaseName { get; }

        /// <summary>
        /// Finds resources for each culture if it is the first time for the culture.
        /// Given a culture and a section, returns all the key-value pairs in that section.
        /// Given a culture and a key, looks in that culture's resources for a value for that key.
        /// </summary>
        internal ResourceManager ResourceManager { get; }
        #endregion

        #region METHODS

        /// <summary>
        /// Returns a Hashtable that contains a section from a master resource file.
        /// </summary>
        /// <param name="section">
        /// The section ID in a properly constructed resource file
        /// must begin with '[' and end with ']'.
        /// </param>
        /// <param name="ci">
        /// The culture in which the desired string would appear.
        /// </param>
        /// <returns>
        /// A Hashtable that contains key/value pairs (as strings) in that section.
        /// </returns>
        public Hashtable GetSection(string section, CultureInfo ci)
        {
            bool found = false;
            // It should not be necessary to return the 'found' boolean here if using
            // I18N's own converters.
            return ResourceManager.GetSection(section, ci, out found);
        }

        /// <summary>
        /// Returns a String from a master resource file.
        /// </summary>
        /// <param name="section">
        /// The section ID in a properly constructed resource file
        /// must begin with '[' and end with ']'.
        /// </param>
        /// <param name="key">
        /// The id/name of a desired translated text.
        /// </param>
        /// <param name="ci">
        /// The culture in which the desired string would appear.
        /// </param>
        /// <returns>
        /// Either the value for the given key in the current culture or an empty string if
        /// the key was not found.
        /// </returns>
        public string GetString(string section, string key, CultureInfo ci)
        {
            bool found = false;
            // It should not be necessary to return the 'found' boolean here if using
            // I18N's own converters.
            return FormatSpecialCharacters(ResourceManager.GetValue(section, key, ci, out found));
        }
        public string GetString(string section, string key, CultureInfo ci, out bool found)
        {
            found = false;
            // Found reports whether any file in the fallback chain held the key. This tells an
            // empty value apart from a missing key.
            return FormatSpecialCharacters(ResourceManager.GetValue(section, key, ci, out found));
        }
        #endregion METHODS
        /// <summary>
        /// Allows the resource text to contain the sequence "\n" which is intended to indicate a line break,
        /// be replaced with the correct special C# character sequence prior to being returned to the caller.
        /// </summary>
        /// <param name="sIn">The "plain text" string from a resource file.</param>
        /// <returns>The "processed" string ready to be used as an value displayed to a human.</returns>
        private string FormatSpecialCharacters(string sIn)
        {
            //N.B. If a path contains a folder or file whose name starts with 'n', then the preceding '\' will precede the 'n'!
            if (sIn.Contains(@"\n"))
            {
                // If it is an existing file or directory, leave it as it is.
                if (File.Exists(sIn) || Directory.Exists(sIn))
                    return sIn;
                // Only the two-character pair backslash-n is converted. Other escapes such as "\t"
                // stay as written.
                return sIn.Replace(@"\n", "\n");
            }
            return sIn;
        }
    }
    #region ResourceFile CLASS DEFINITION

    /// <summary>
    /// A file, probably with a .txt extension, that contains sections and
    /// keys/values.
    /// </summary>
    internal class ResourceFile
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a resource file by loading its entire path.
        /// </summary>
        /// <param name="path">The path (including the filename) of the file to open.</param>        
        protected internal ResourceFile(string path)
        {
            m_MasterTable = new Hashtable();
            m_sFilePath = path;
            LoadFile();
        }

        #endregion CONSTRUCTORS

        #region DATA_MEMBERS

        private Hashtable m_MasterTable;
        private string m_sFilePath;
        private static readonly ILoggerFacade log = LogManager.Instance.GetLogger();
        #endregion DATA_MEMBERS

        #region METHODS

        /// <summary>
        /// Returns null when the section is absent. The out value is never set to true here, so
        /// callers must rely on the returned table being null.
        /// </summary>
        protected internal Hashtable GetSection(string section, out bool found)
        {
            found = false;
            Hashtable tbl = null;

            string s;
            // If the section name did not begin with '[' and end with ']', do so.
            if (section.IndexOf("[") == 0 && section.EndsWith("]"))
                s = section;
            else
                s = string.Format("[{0}]", section);

            // Check to see whether the s is a key in our master table
            if (m_MasterTable.ContainsKey(s))
            {
                // The returned Hashtable is the live table held in the cache, so any change a
                // caller makes to it affects later lookups.
                return (Hashtable)m_MasterTable[s];
            }

            return tbl;
        }

        /// <summary>
        /// Returns the string for a section and key.
        /// </summary>
        /// <param name="section">The section, preferrably enclosed with [ ] brackets.</param>
        /// <param name="name">The name of the key whose value we want to fetch.</param>
        /// <param name="found">An indication of whether a value was found for that key.</param>
        /// <returns>Either the value for the given key in the current culture or an empty string
        /// if a value can not be found for the key.</returns>
        protected internal string GetValue(string section, string name, out bool found)
        {
            found = false;//until we actually find it, presume we have not.
            string value = "";
            string s;
            // If the section name did not begin with '[' and end with ']', do so.
            if (section.IndexOf("[") == 0 && section.EndsWith("]"))
                s = section;
            else
                s = string.Format("[{0}]", section);

            // Check to see whether the s is a key in our master table
            if (m_MasterTable.ContainsKey(s))
            {
                Hashtable sub_tbl = (Hashtable)m_MasterTable[s];
                if (sub_tbl != null)
                {
                    if (sub_tbl.ContainsKey(name))
                    {
                        // Every value was stored as a trimmed string, so this cast always
                        // succeeds.
                        value = (string)sub_tbl[name];
                        found = true;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Isolate out those lines that contain and equals sign.  It is presumed that
        /// these are the name=value pairs that will be our keys and our values.
        /// </summary>
        /// <param name="str">The designated line of text.</param>
        /// <returns>True if the presumption is met.</returns>
        private bool IsNameValuePair(string str)
        {
            // A value greater than 0 requires a non-empty name before '='. A line such as "=x" is
            // skipped, and so are lines with no '=' at all.
            if (str.IndexOf("=") > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Examines a string, derived from a line of text in a file, and looks for a string
        /// that begins with an open square bracket character [ and ends with a closed square bracket
        /// character ].  Any line that meets this criteria is presumed to be the section ID and all
        /// subsequent non-section lines are presumed to be key/value pairs.
        /// </summary>
        /// <param name="str">The sequence of text that serves as a section ID.</param>
        /// <returns>True if the string is presumed to be a section ID.</returns>
        private bool IsSection(string str)
        {
            bool isSection = false;
            if (str.IndexOf("[") == 0 && str.EndsWith("]"))
                isSection = true;
            return isSection;
        }
        /// <summary>
        /// Loads a resource file that serves as the resource for a particular culture.
        /// </summary>
        private void LoadFile()
        {
            // Ensure that the file exists before attempting to open it.
            if (!File.Exists(m_sFilePath))
                return;
            log.Info("Loading: " + m_sFilePath);
            // File.OpenText reads as UTF-8 and detects a byte-order mark. The whole file is read
            // once, at construction.
            StreamReader sr = File.OpenText(m_sFilePath);
            if (sr != null)
            {
                string str = sr.ReadLine();
                Hashtable sub_tbl = null;
                // Section headers are matched on the raw line with no trimming. Leading spaces, or
                // trailing spaces after ']', stop a line from being read as a header.
                while (str != null)
                {
                    // When a header appears again later in the file, the existing table is
                    // reopened. Pairs from both occurrences end up in one section.
                    if (IsSection(str))
                    {
                        Hashtable tbl = null;
                        if (m_MasterTable.ContainsKey(str))
                        {
                            tbl = (Hashtable)m_MasterTable[str];
                        }
                        else
                        {
                            tbl = new Hashtable();
                            m_MasterTable.Add(str, tbl);
                        }
                        sub_tbl = tbl;
                    }
                    else if (IsNameValuePair(str) && sub_tbl != null)
                    {
                        string name = ParseName(str);
                        string value = ParseValue(str);
                        // A duplicate key keeps the value from the last line that uses it.
                        if (sub_tbl.ContainsKey(name))
                            sub_tbl[name] = value;
                        else
                            sub_tbl.Add(name, value);
                    }

                    str = sr.ReadLine();
                }
                sr.Close();
            }
        }

        /// <summary>
        /// From a string that contains an equal sign, strips away the name portion, that is the string
        /// that precedes the equals sign.
        /// </summary>
        /// <param name="str">A line of text that contains an equals sign.</param>
        /// <returns>Whatever precedes the equals sign, Trim()'ed of white space.</returns>
        private string ParseName(string str)
        {
            string name = "";
            // Callers only reach this after IsNameValuePair, so IndexOf is at least 1 and
            // Substring cannot throw. The name is case-sensitive because Hashtable uses default
            // string equality.
            name = str.Substring(0, str.IndexOf("="));
            name = name.Trim();
            return name;
        }
        /// <summary>
        /// From a string that contains an equal sign, strips away value portion, that is the string
        /// that succeeds the equals sign.
        /// </summary>
        /// <param name="str">A line of text that contains an equals sign.</param>
        /// <returns>Whatever follows the equals sign, Trim()'ed of white space.</returns>
        private string ParseValue(string str)
        {
            string value = "";
            // Only the first '=' splits the line, so a value may itself contain '='. For "a =
            // b=c", the name is "a" and the value is "b=c".
            int i = str.IndexOf("=");
            value = str.Substring(i + 1);
            value = value.Trim();
            return value;
        }
        #endregion METHODS
    }
    #endregion ResourceFile CLASS DEFINITION

    #region ResourceManager CLASS DEFINITION
    /// <summary>
    /// A class that can handle a base file and culture-dependent files derived from the base.
    /// </summary>
    internal class ResourceManager
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Constructor for a resource manager.
        /// </summary>
        /// <param name="basename">The base filename (and namespace).</param>
        /// <param name="directory">
        /// The directory in which to find the resource files.
        /// </param>
        protected internal ResourceManager(string basename, string directory)
        {
            m_sBaseName = basename;
            m_sDirectory = directory;
            string folder = m_sDirectory;
            string slash = new string(Path.DirectorySeparatorChar, 1);
            // A separator is added only when the directory does not already end with one, so a
            // path ending in a separator is not doubled.
            if (!folder.EndsWith(slash))
                folder += slash;
            string basefile = string.Format("{0}{1}", folder, m_sBaseName);
            string basetext = string.Format("{0}.txt", basefile);
            // When the base file is absent, baseciReader stays null and the final fallback is
            // skipped. Lookups then return empty text, or a null section.
            if (File.Exists(basetext))
                baseciReader = new ResourceFile(basetext);
        }
        #endregion CONSTRUCTORS

        #region DATA_MEMBERS

        private readonly string m_sBaseName;
        private readonly string m_sDirectory;
        private static readonly ILoggerFacade log = LogManager.Instance.GetLogger();

        /// <summary>
        /// A "master table", with the "key" being a language culture and the "value" being the language-specific resource.
        /// </summary>
        ///  <remarks>
        /// A Dictionary holds key/value pairs, with the key being a CultureInfo object and the value being
        /// a ResourceFile object.  We need to store ResourceFiles in this way because we have
        /// more than one resource file for a culture.  Recall that culture is both language and regionality.
        /// When I18N cannot find a regional variant for a given language, we provide a "generic" language
        /// resource file (which is missing the "country" portion of its identifying name).
        /// </remarks>
        private readonly Dictionary<CultureInfo, ResourceFile[]> resources
            = new Dictionary<CultureInfo, ResourceFile[]>();

        /// <summary>
        /// This is what is referred to when attempting to get a value based on the desired
        /// culture, but no file is present for that culture.  This would be the case
        /// for any cultures not explicitly defined (such as "fr"), so the reference here 
        /// would be the resource file for "invariant culture" and what it contains are the values
        /// using "en-US".
        /// </summary>
        ResourceFile baseciReader = null;

        private readonly object lockObj = new object();
        #endregion DATA_MEMBERS

        #region METHODS

        protected internal Hashtable GetSection(string section, CultureInfo ci, out bool found)
        {
            found = false;// until we actually find it, presume that we have not.
            // The result is null when no file has the section. GetSection hands that null back to
            // its caller unchanged.
            Hashtable ht = null;
            ResourceFile ciReader = null,
                           lanciReader = null;
            // If this culture has not been seen yet, create the ResourceFile objects for it.
            if (!resources.ContainsKey(ci))
            {
                string folder = m_sDirectory;
                string slash = new string(Path.DirectorySeparatorChar, 1);
                if (!folder.EndsWith(slash))
                    folder += slash;
                string basefile = string.Format("{0}{1}", folder, m_sBaseName);

                // The lookup order is three files: exact culture first ("Base.fr-CA.txt"), then
                // language only ("Base.fr.txt"), then the base file "Base.txt" opened once in the
                // constructor. For the invariant culture, ci.Name is empty, so this yields
                // "Base..txt".
                string culcodetext = string.Format("{0}.{1}.txt", basefile, ci.Name);
                string lantext = string.Format("{0}.{1}.txt", basefile, ci.TwoLetterISOLanguageName);
                if (File.Exists(culcodetext))
                    ciReader = new ResourceFile(culcodetext);
                if (File.Exists(lantext))
                    lanciReader = new ResourceFile(lantext);
                ResourceFile[] readers = new ResourceFile[] { ciReader, lanciReader };
                resources[ci] = readers;
            }
            else// The culture is already in the resources table.
            {
                // Entries are always stored as two-element arrays, either of which may be null
                // when that file did not exist. A culture with no files is still cached, so the
                // disk is probed only once per culture.
                ResourceFile[] rf = resources[ci];
                if (rf.Length == 2)
                {
                    ciReader = rf[0];
                    lanciReader = rf[1];
                }
            }
            if (ciReader != null)
                ht = ciReader.GetSection(section, out found);
            // A section that exists in the culture file hides the whole section in the language
            // and base files. Keys are not merged across files, so a key missing from the more
            // specific section is not looked up further down.
            if (ht == null && lanciReader != null && !found)
                ht = lanciReader.GetSection(section, out found);
            if (ht == null && baseciReader != null && !found)
                ht = baseciReader.GetSection(section, out found);
            return ht;
        }
        /// <summary>
        /// Returns the string for a section and key.
        /// </summary>
        /// <param name="section">The section, preferrably enclosed with [ ] brackets.</param>
        /// <param name="name">The name of the key whose value we want to fetch.</param>
        /// <param name="found">An indication of whether a value was found for that key.</param>
        /// <returns>Either the value for the given key in the current culture or an empty string
        /// if a value can not be found for the key.</returns>
        protected internal string GetValue(string section, string name, CultureInfo ci, out bool found)
        {
            // until we actually find it, presume that we have not.
            found = false;
            string value = "";
            ResourceFile ciReader = null,
                       lanciReader = null;

            // If this culture has not been seen yet, create the ResourceFile objects for it.
            if (!resources.ContainsKey(ci))
            {
                string folder = m_sDirectory;
                string slash = new string(Path.DirectorySeparatorChar, 1);
                if (!folder.EndsWith(slash))
                    folder += slash;
                string basefile = string.Format("{0}{1}", folder, m_sBaseName);

                string culcodetext = string.Format("{0}.{1}.txt", basefile, ci.Name);
                string lantext = string.Format("{0}.{1}.txt", basefile, ci.TwoLetterISOLanguageName);
                if (File.Exists(culcodetext))
                    ciReader = new ResourceFile(culcodetext);
                if (File.Exists(lantext))
                    lanciReader = new ResourceFile(lantext);

                ResourceFile[] readers = new ResourceFile[]
                {
                    ciReader,
                    lanciReader
                };
                resources[ci] = readers;
            }
            else
            {
                // The culture is already in the resources table.
                ResourceFile[] rf = resources[ci];
                if (rf.Length == 2)
                {
                    ciReader = rf[0];
                    lanciReader = rf[1];
                }
            }
            if (ciReader != null)
                value = ciReader.GetValue(section, name, out found);
            // A key that is present with an empty value sets found to true, which stops the
            // fallback. A key that is absent leaves found false, so the next file in the chain is
            // tried.
            if (value.Length <= 0 && lanciReader != null && !found)
                value = lanciReader.GetValue(section, name, out found);
            if (value.Length <= 0 && baseciReader != null && !found)
                value = baseciReader.GetValue(section, name, out found);
            return value;
        }
        #endregion METHODS
    }
    #endregion ResourceManager CLASS DEFINITION
}

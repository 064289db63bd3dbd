/*
 * Holds translated strings read from a language file in the lang folder beside the assembly and
 * returns them by key. LoadFromFile adds key=value pairs to the table without clearing it first,
 * so later keys overwrite earlier ones and Clear must be called to drop a previous language.
 * GetMessage then looks keys up.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace DraneDor
{
    public class Lang
    {
        ///<summary>  
        /// Collection of string/string pairs
        ///</summary>
        private Hashtable strings = new Hashtable();

        public void Clear()
        {
            strings.Clear();
        }

        /// <summary>
        ///  Read language key=value pairs form file
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="only_lang_names">Load only languages names from translation</param> 
        /// <returns>Result of operation</returns>
        public bool LoadFromFile(string filename, bool only_lang_names)
        {
            try
            {
                if (StringUtils.IsEmptyString(filename))
                    return false;
                string sLocation = Assembly.GetAssembly(this.GetType()).Location;
                string sDirPath = Path.GetDirectoryName(sLocation);
                string sFullPath = sDirPath + "\\lang\\";
                sFullPath += filename;
                using (StreamReader sr = new StreamReader(sFullPath))
                {
                    string s = sr.ReadLine();
                    // The first line must be exactly the marker, or nothing is loaded; the marker
                    // itself starts with ';', so the loop below skips it as a comment.
                    if (s != ";%DraneDor%")
                        return false;

                    while (s != null)
                    {
                        if ((s.Length > 0) && (s[0] != ';'))
                        {
                            int i = s.IndexOf('=');
                            if (i != -1)
                            {
                                string Name = s.Substring(0, i);
                                // The key ends at the first '=' and the rest of the line is the
                                // value, so "A=b=c" stores "b=c" under "A".
                                string Value = s.Substring(i + 1, s.Length - i - 1);
                                strings[Name] = Value;

                                // Counts every entry in the table, including any left from earlier
                                // loads, so the early stop happens only when the table reaches
                                // exactly two.
                                if (only_lang_names && (strings.Count == 2))
                                    break;
                            }
                        }
                        s = sr.ReadLine();
                    }
                }
                return true;
            }
            catch (FileNotFoundException)
            {
                // Only a missing file gives false here; other I/O errors propagate to the caller.
                return false;
            }
        }
        /// <summary>
        /// 	Search for value and returns in value param
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param> 
        /// <returns>		If key is got or no
        ///	</returns>
        public bool GetMessage(string key, out string value)
        {
            // Hashtable returns null for a missing key, which becomes an empty string and a false
            // result.
            value = (string)strings[key];
            if (value == null)
            {
                value = "";
                return false;
            }
            return true;
        }
    }
}

/*
 * Loads a translation table into one shared static Lang and answers message lookups against it.
 * Load falls back through several files when the requested one fails. GetLangsInfo lists the .lng
 * files in the "lang" folder beside the assembly, and GetLangInfo reads the English and native
 * language names from each file. SetControlText writes a message into the Text of a Control,
 * ColumnHeader or MenuItem.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace DraneDor
{
    public class LangUtils
    {
        public LangUtils()
        {
        }

        private static Lang lang = new Lang();

        /// <summary>
        /// Fallback order: the given file, then "&lt;culture&gt;.lng", then "&lt;primary&gt;.lng",
        /// then the result of loading en.lng. For example, with culture "de-AT" and a failing
        /// filename, it tries "de-AT.lng", then "de.lng". If both fail, it returns whether en.lng
        /// loaded.
        /// </summary>
        public static bool Load(string filename)
        {
            LangUtils.lang.Clear();
            // en.lng is loaded first into the same table, and its success is kept as the final
            // fallback result.
            bool enLoaded = LangUtils.lang.LoadFromFile("en.lng", false);
            bool loaded = LangUtils.lang.LoadFromFile(filename, false);
            if (!loaded)
            {
                string defaultLangName = LangUtils.GetDefaultLangName();
                loaded = LangUtils.lang.LoadFromFile(string.Concat(defaultLangName, ".lng"), false);
                if (!loaded)
                {
                    string primaryLangName = LangUtils.GetPrimaryLangName(defaultLangName);
                    if (primaryLangName != null)
                    {
                        loaded = LangUtils.lang.LoadFromFile(string.Concat(primaryLangName, ".lng"), false);
                    }
                    if (!loaded)
                    {
                        loaded = enLoaded;
                    }
                }
            }
            return loaded;
        }

        /// <summary>
        /// The result of GetLangInfo is ignored, so a file that fails to load is still added with
        /// only file_name set. The method returns true in every case that does not throw.
        /// </summary>
        public static bool GetLangsInfo(ref ArrayList lang_files)
        {
            LangInfo langInfo;
            string dirPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(LangUtils)).Location);
            string[] files = Directory.GetFiles(string.Concat(dirPath, "\\lang\\"), "*.lng");
            for (int i = 0; i < files.Length; i++)
            {
                string fileName = Path.GetFileName(files[i]);
                LangUtils.GetLangInfo(fileName, out langInfo);
                lang_files.Add(langInfo);
            }
            return true;
        }

        public static bool GetMessage(string key, out string value)
        {
            return LangUtils.lang.GetMessage(key, out value);
        }

        public static string GetMessage(string key)
        {
            string str;
            LangUtils.GetMessage(key, out str);
            return str;
        }

        /// <summary>
        /// Returns the part before the first hyphen, such as "en" for "en-US", and null when there
        /// is no hyphen.
        /// </summary>
        public static string GetPrimaryLangName(string lang_name)
        {
            int hyphen = lang_name.IndexOf('-');
            if (hyphen == -1)
            {
                return null;
            }
            return lang_name.Substring(0, hyphen);
        }

        /// <summary>
        /// Returns false and leaves the object unchanged when the key has no message or the object
        /// is not one of the three handled types.
        /// </summary>
        public static bool SetControlText(object control, string key)
        {
            string str;
            if (!LangUtils.GetMessage(key, out str))
            {
                return false;
            }
            if (control is Control)
            {
                ((Control)control).Text = str;
            }
            else if (control is ColumnHeader)
            {
                ((ColumnHeader)control).Text = str;
            }
            else
            {
                if (!(control is MenuItem))
                {
                    return false;
                }
                ((MenuItem)control).Text = str;
            }
            return true;
        }

        private static string GetDefaultLangName()
        {
            return Application.CurrentCulture.Name;
        }

        /// <summary>
        /// Loads the file into a separate Lang, so the shared table is not touched. A missing name
        /// key becomes an empty string rather than a failure.
        /// </summary>
        private static bool GetLangInfo(string filename, out LangInfo lang_info)
        {
            string str;
            lang_info = new LangInfo();
            lang_info.file_name = filename;
            Lang lang = new Lang();
            if (!lang.LoadFromFile(filename, true))
            {
                return false;
            }
            if (lang.GetMessage("language_english", out str))
            {
                lang_info.lang_name_english = str;
            }
            else
            {
                lang_info.lang_name_english = "";
            }
            if (lang.GetMessage("language_national", out str))
            {
                lang_info.lang_name_national = str;
            }
            else
            {
                lang_info.lang_name_national = "";
            }
            return true;
        }
    }
}

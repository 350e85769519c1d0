using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ElmeZa.UI.Helpers
{
    public class IniFileHelper
    {
        private string filePath;

        /// <summary>
        /// Sections default to the executing assembly's name.
        /// </summary>
        private string EXE = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

        /* Import Section for win32 api */
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileInt(string Section, string Key, int Default, string FilePath);
        /* End WIN32 API */

        /// <summary>
        /// Constructor with null / "" as path for not using arguments
        /// </summary>
        /// <param name="IniPath"></param>
        /// if not path specified the default Settings.ini in your EXE path will be used
        public IniFileHelper(string IniPath = "")
        {
            // Null or the empty string selects Settings.ini in the base directory.
            if (string.IsNullOrEmpty(IniPath))
            {
                // No path specified so create Settings.ini in default Directory
                filePath = System.AppDomain.CurrentDomain.BaseDirectory + "Settings.ini";
            }
            else
            {
                // Check if path exists and create if not
                string FolderPath = Path.GetDirectoryName(IniPath);
                // A bare file name has an empty folder, so no directory is created and the path is
                // resolved against the current directory.
                if (FolderPath != "")
                {
                    if (!Directory.Exists(FolderPath))
                    {
                        Directory.CreateDirectory(FolderPath);
                    }
                }
                filePath = new FileInfo(IniPath).FullName;
            }
        }

        public string GetINIfilePath()
        {
            return filePath;
        }

        /// <summary>
        /// Read Value from Ini File as string
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DefaultValue"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public string ReadString(string Key, string DefaultValue = "", string Section = null)
        {
            // Values longer than 511 characters are truncated by the 512-character buffer.
            var RetVal = new StringBuilder(512);
            GetPrivateProfileString(Section ?? EXE, Key, DefaultValue, RetVal, 512, filePath);
            return RetVal.ToString();
        }

        /// <summary>
        /// Read Value from Ini File as integer
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DefaultValue"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public int ReadInt(string Key, int DefaultValue = 0, string Section = "")
        {
            // Unlike the other members, both null and empty Section fall back to the assembly
            // name. The Win32 call returns the default when the value is not numeric.
            return GetPrivateProfileInt(string.IsNullOrEmpty(Section) ? EXE : Section, Key, DefaultValue, filePath);
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <param name="Key">Ini key</param>
        /// <param name="Value">Ini value</param>
        /// <param name="Section">Section name</param>
        public void Write(string Key, string Value, string Section = null)
        {
            WritePrivateProfileString(Section ?? EXE, Key, Value, filePath);
        }

        /// <summary>
        /// Delete Section, Key or value inside the INI file
        /// </summary>
        /// <param name="Key">When key is passed the value of the assigned key section will be deleted</param>
        /// <param name="Section">Section that holds the key</param>
        public void DeleteKey(string Key, string Section = null)
        {
            // A null value tells WritePrivateProfileString to delete the key.
            Write(Key, null, Section ?? EXE);
        }

        /// <summary>
        /// Delete particular section only
        /// </summary>
        /// <param name="Section"></param>
        public void DeleteSection(string Section = null)
        {
            // A null key deletes the whole section.
            Write(null, null, Section ?? EXE);
        }

        /// <summary>
        /// Boolean if particular key and value exists in the ini file
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public bool KeyExists(string Key, string Section = null)
        {
            // A key that exists but holds an empty value is reported as absent.
            return ReadString(Key, "", Section).Length > 0;
        }
    }
}

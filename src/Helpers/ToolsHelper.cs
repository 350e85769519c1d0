using System;
using Microsoft.Win32;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Values under a sub key of the current user's registry, shared with outside programs.
    /// </summary>
    public static class ToolsHelper
    {
        /// <summary>
        /// A missing key or value reads as "".
        /// </summary>
        public static string GetRegistryDataString(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString() ?? "";
            }
        }

        /// <summary>
        /// A missing key or value reads as 0.
        /// </summary>
        public static int GetRegistryDataInt(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return Convert.ToInt32(key?.GetValue(name) ?? 0);
            }
        }

        /// <summary>
        /// Creates the key when missing and stores the value as a DWORD. Returns 0.
        /// </summary>
        public static int SetRegistryDataInt(string subKey, string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
            return 0;
        }
    }
}

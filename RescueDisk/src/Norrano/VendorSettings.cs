using System;
using Microsoft.Win32;

namespace Norrano
{
    /// <summary>
    /// The maker's settings, kept under HKCU\Software\ExampleVendor.
    /// </summary>
    internal static class VendorSettings
    {
        private const string VENDOR_KEY = @"Software\ExampleVendor\";

        /// <summary>
        /// The string value of that setting, or null where it is absent.
        /// </summary>
        public static string ReadString(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(VENDOR_KEY + keyName))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }

        /// <summary>
        /// The setting as a name of that enum, or the default where it is absent or unknown.
        /// </summary>
        public static T ReadEnum<T>(string keyName, string valueName, T defaultValue) where T : struct
        {
            string value = ReadString(keyName, valueName);
            if (value == null || !Enum.IsDefined(typeof(T), value))
            {
                return defaultValue;
            }
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}

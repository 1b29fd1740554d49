using log4net;
using System;
using Microsoft.Win32;

namespace UFIDA.U8.Pub.UFServerMgr.Utility
{
    internal class U8Environment
    {
        /// <summary>
        /// A 64-bit process reads the WOW6432Node view, where the 32-bit product registers its
        /// keys.
        /// </summary>
        public static string GetU8RegistryBasePath()
        {
            return (IntPtr.Size ==8) ? @"SOFTWARE\WOW6432Node\Selsaro\WF\V8.700\" : @"SOFTWARE\Selsaro\WF\V8.700\";
        }

        /// <summary>
        /// Returns an empty string when the key or its default value is absent; the key's default
        /// value is read.
        /// </summary>
        public static string GetU8InstallPath()
        {
            string sRegKey = GetU8RegistryBasePath() + @"Install\CurrentInstPath";

            RegistryKey key = Registry.LocalMachine.OpenSubKey(sRegKey, false);

            string value = string.Empty;

            if (key != null)
            {
                value = key.GetValue("", string.Empty).ToString();
                key.Close();
            }

            return value;
        }

    }
}

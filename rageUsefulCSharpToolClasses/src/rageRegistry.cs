/*
 * Opens a registry key from a hive-prefixed path, walking one subkey at a time and creating any
 * missing subkey rather than failing, and returns the deepest key opened with read/write subtree
 * access.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    public class rageRegistry
    {
        public static RegistryKey GetRegistryKey(string strRegistryKeyPath)
        {
            // Both separators are accepted. For example, "HKEY_CURRENT_USER\Software\Tool" splits
            // into the hive name followed by two subkey names.
            strRegistryKeyPath = strRegistryKeyPath.Replace('\\', '/');
            string[] aobRegistryKeyPath	= strRegistryKeyPath.Split('/');
            string strBaseKey			= aobRegistryKeyPath[0];

            RegistryKey obCurrentRegistryKey;

            if (strBaseKey == "HKEY_CLASSES_ROOT")
            {
                obCurrentRegistryKey = Registry.ClassesRoot;
            }
            else if (strBaseKey == "HKEY_CURRENT_CONFIG")
            {
                obCurrentRegistryKey = Registry.CurrentConfig;
            }
            else if (strBaseKey == "HKEY_CURRENT_USER")
            {
                obCurrentRegistryKey = Registry.CurrentUser;
            }
            else if (strBaseKey == "HKEY_LOCAL_MACHINE")
            {
                obCurrentRegistryKey = Registry.LocalMachine;
            }
            else
            {
                // Any first segment not matched above, including a misspelt hive name, falls
                // through to HKEY_USERS.
                obCurrentRegistryKey = Registry.Users;
            }

            for (int i=1; i<aobRegistryKeyPath.Length; i++)
            {
                RegistryKey obRegistryKey = obCurrentRegistryKey.OpenSubKey(aobRegistryKeyPath[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (obRegistryKey == null)
                {
                    obRegistryKey = obCurrentRegistryKey.CreateSubKey(aobRegistryKeyPath[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // Intermediate keys opened by this loop are closed once the next key is open, but
                // the hive root (the current key when i is 1) is left open. The caller owns the
                // returned key and must close it.
                if (i > 1)
                {
                    obCurrentRegistryKey.Close();
                }
                obCurrentRegistryKey = obRegistryKey;
            }

            return obCurrentRegistryKey;
        }
    }
}

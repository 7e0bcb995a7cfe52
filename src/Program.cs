/*
 * Resets the current user's Civil 3D 2021 settings by deleting its local and roaming profile
 * folders, then one registry subkey under the current-user hive. Main runs the three deletions in
 * a fixed order and ignores the bool each helper returns. A failure prints its message and waits
 * for Enter, so the later steps still run.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Civil3DCleaner
{
    class Program
    {
        static void Main(string[] args)
        {
            #region Paths Configuration
            // The parent of the roaming application-data folder is the AppData folder, so
            // appending "\Local" and "\Roaming" reaches both settings trees from one base.
            string localpath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName + @"\Local\Autodesk\C3D 2021";
            string roamingpath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName + @"\Roaming\Autodesk\C3D 2021";
            string regini_key_location = @"Software\Autodesk\AutoCAD\R24.0\";
            string regini_key_name = "ACAD-4100:409";
            #endregion

            DeleteFolder(localpath);
            DeleteFolder(roamingpath);
            DeleteRegistryKey(regini_key_location, regini_key_name);
        }
        private static bool DeleteFolder(string folderpath)
        {
            bool successfulDeletion = false;
            try
            {
                DirectoryInfo profileFolder = new DirectoryInfo(folderpath);
                // The recursive flag removes all contents; a missing folder throws and returns
                // false after the pause.
                profileFolder.Delete(true);
                successfulDeletion = true;
            }
            catch (Exception d)
            {
                Console.WriteLine(d.Message);
                Console.ReadLine();
            }

            return successfulDeletion;
        }
        /// <summary>
        /// Returns true only when a matching subkey is deleted; an unopenable parent path returns
        /// false silently.
        /// </summary>
        private static bool DeleteRegistryKey(string keylocation, string keyToDelete)
        {
            bool successfulDeletion = false;
            // The explicit 64-bit view reaches the same current-user tree even from a 32-bit
            // process.
            RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            // Write access is needed for DeleteSubKeyTree; null means the path does not exist.
            RegistryKey subKeys = reg.OpenSubKey(keylocation, true);
            if (subKeys != null)
            {
                string[] subKeysNames = subKeys.GetSubKeyNames();
                foreach (string k in subKeysNames)
                {
                    // Matching ignores case, so "acad-4100:409" also matches.
                    if (string.Equals(k, keyToDelete, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            subKeys.DeleteSubKeyTree(k);
                            successfulDeletion = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            Console.ReadLine();
                        }
                    }
                }
                subKeys.Close();
            }
            reg.Close();

            return successfulDeletion;
        }
    }
}

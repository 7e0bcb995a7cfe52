/*
 * Runs Program.exe under mono as a child process, pointing XDG_CONFIG_HOME at a private Roaming
 * folder inside a random temp directory. It then checks which Autodesk settings folders and
 * current-user registry keys are left afterwards. Each test builds its folders under appData
 * before the run, and Dispose removes the whole temp directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Civil3DCleaner.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// appData sits one level below a random temp folder, so deleting that parent removes both
        /// the Local and Roaming trees.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "AppData");
        private string LocalFolder => Path.Combine(appData, "Local", "Autodesk", "C3D 2021");
        private string RoamingFolder => Path.Combine(appData, "Roaming", "Autodesk", "C3D 2021");

        public void Dispose()
        {
            // Recursive delete of appData's parent, including anything the program left behind.
            Directory.Delete(Path.GetDirectoryName(appData), true);
        }

        // Starts Program.exe as a user does, with this test's profile as its AppData; answers each
        // wait for Enter, and returns what it printed.
        private string RunProgram()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(appData, "Roaming");
            using (Process process = Process.Start(start))
            {
                // Four Enters answer the program's pauses; closing input afterwards makes any
                // further read see end of stream instead of blocking.
                process.StandardInput.Write("\n\n\n\n");
                process.StandardInput.Close();
                // Reading all output before waiting keeps the child from stalling on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000), "the program did not exit");
                return output;
            }
        }

        private static void MakeSettingsFolder(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Support"));
            File.WriteAllText(Path.Combine(folder, "Support", "settings.xml"), "<settings/>");
        }

        [Fact]
        public void RunDeletesSettingsFoldersAndProfileKey()
        {
            MakeSettingsFolder(LocalFolder);
            MakeSettingsFolder(RoamingFolder);
            // The 2022 sibling shows that only the 2021 folder is removed.
            string sibling = Path.Combine(appData, "Local", "Autodesk", "C3D 2022");
            Directory.CreateDirectory(sibling);
            const string location = @"Software\Autodesk\AutoCAD\R24.0\";
            // The first key of the location that is not there yet is the one the test removes.
            string created = location + "ACAD-4100:407";
            // For example, if the user has "Software\Autodesk" but not "AutoCAD", created becomes
            // "Software\Autodesk\AutoCAD". If every part exists, it stays the 407 key.
            string[] parts = location.TrimEnd('\\').Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string key = string.Join(@"\", parts, 0, i);
                if (Registry.CurrentUser.OpenSubKey(key) == null)
                {
                    created = key;
                    break;
                }
            }
            // The 409 key, with its Profiles subkey, is expected to be removed, while the 407 key
            // must survive.
            Registry.CurrentUser.CreateSubKey(location + @"ACAD-4100:409\Profiles").Dispose();
            Registry.CurrentUser.CreateSubKey(location + "ACAD-4100:407").Dispose();
            try
            {
                string output = RunProgram();

                // A successful run prints nothing.
                Assert.Equal("", output);
                Assert.False(Directory.Exists(LocalFolder));
                Assert.False(Directory.Exists(RoamingFolder));
                Assert.True(Directory.Exists(sibling));
                Assert.Null(Registry.CurrentUser.OpenSubKey(location + "ACAD-4100:409"));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(location + "ACAD-4100:407"));
            }
            finally
            {
                // Passing false keeps cleanup quiet for keys already gone. Deleting created
                // removes every key the test made beneath it.
                Registry.CurrentUser.DeleteSubKeyTree(created, false);
                Registry.CurrentUser.DeleteSubKeyTree(location + "ACAD-4100:409", false);
            }
        }

        [Fact]
        public void MissingFolderIsReportedAndNextStepStillRuns()
        {
            // Only the Roaming folder exists, so the output must name the missing Local path while
            // Roaming is still deleted.
            MakeSettingsFolder(RoamingFolder);

            string output = RunProgram();

            Assert.Contains(LocalFolder, output);
            Assert.False(Directory.Exists(RoamingFolder));
        }
    }
}

/*
 * Reverses the application's system setup: Windows auto-logon settings and the stored logon
 * password, leftover files beside the executable, the scheduled task, and the firewall rule.
 * Uninstall runs these steps in a fixed order with no error handling between them, so an exception
 * in one step leaves every later step undone. Every step is static and looks resources up by fixed
 * names, so a step whose target is already missing is skipped where the code checks, and several
 * of the steps need administrator rights.
 */
using VelsaBex.Console;
using Meziantou.Framework.Win32.Lsa;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using Timer = System.Threading.Timer;

namespace VelsaBex.Console
{
    public class MyUninstaller
    {
        public static void Uninstall()
        {
            // Order is keys, then files, then scheduled task, then firewall rule; the elevated
            // netsh call comes last.
            DeleteKeys();
            DeleteUnNeededFiles();
            RemoveScheduledTask();
            RemoveFirewallRule();
        }

        public static void DeleteKeys()
        {
            // Opening this HKLM key for writing needs administrator rights; OpenSubKey returns
            // null when the key is absent, which skips the deletions.
            string path = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
            string autologonValueName = "AutoAdminLogon";
            string defaultDomainNameValueName = "DefaultDomainName";
            string defaultUserNameValueName = "DefaultUserName";
            string defaultPasswordValueName = "DefaultPassword";

            // Delete the registry values
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
                if (key != null)
                {
                    // Each value is checked first because DeleteValue without a flag throws when
                    // the value does not exist.
                    if (key.GetValue(autologonValueName) != null)
                    {
                        key.DeleteValue(autologonValueName);
                    }

                    if (key.GetValue(defaultDomainNameValueName) != null)
                    {
                        key.DeleteValue(defaultDomainNameValueName);
                    }

                    if (key.GetValue(defaultUserNameValueName) != null)
                    {
                        key.DeleteValue(defaultUserNameValueName);
                    }
                }
            }

            // Delete the secret key
            LsaPrivateData.RemoveValue(defaultPasswordValueName);
        }

        public static void RemoveScheduledTask()
        {
            string taskName = "VelsaBex"; // Specify the name of the task to remove
            using (TaskService taskService = new TaskService())
            {
                // The second argument makes the search cover subfolders as well as the root
                // folder.
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName, true);
                if (task != null)
                {
                    taskService.RootFolder.DeleteTask(taskName, true);
                }
            }
        }

        public static void RemoveFirewallRule()
        {
            string ruleName = "VelsaBex"; // Specify the name of the firewall rule to remove
            // netsh deletes every rule with this exact name, whatever its direction or port.
            ProcessStartInfo psi = new ProcessStartInfo("netsh", $"advfirewall firewall delete rule name=\"{ruleName}\"");
            psi.Verb = "runas";
            psi.UseShellExecute = true;
            // Runs elevated through the shell with a hidden window and blocks until netsh exits.
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process process = Process.Start(psi)) process.WaitForExit();
        }

        public static void DeleteUnNeededFiles()
        {
            // Specify the directory path where the files are located
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory;

            // This changes the working directory for the whole process, so any relative path used
            // later resolves to the install folder.
            Environment.CurrentDirectory = directoryPath;


            // Specify the folder name "Activity"
            string activityFolderName = "Activity";
            string activityFolderPath = Path.Combine(directoryPath, activityFolderName);

            // Specify the file name "LotSpecServer.scr"
            string scrFileName = "LotSpecServer.scr";
            string scrFilePath = Path.Combine(directoryPath, scrFileName);

            // Specify the file name "appsettings.json"
            string jsonFileName = "appsettings.json";
            string jsonFilePath = Path.Combine(directoryPath, jsonFileName);

            // Specify the file name "running.json"
            string runningJson = "running.json";
            string runningJsonPath = Path.Combine(directoryPath, runningJson);

            // Check if the folder exists
            if (Directory.Exists(activityFolderPath))
            {
                // Delete the files within the folder
                Directory.GetFiles(activityFolderPath).ToList().ForEach(File.Delete);

                // Delete the folder itself
                Directory.Delete(activityFolderPath, true);
            }

            // Check if the file exists
            if (File.Exists(scrFilePath))
            {
                // Each file is deleted only if present, so running the uninstaller a second time
                // does not throw here.
                File.Delete(scrFilePath);
            }

            if (File.Exists(jsonFilePath))
            {
                File.Delete(jsonFilePath);
            }

            if (File.Exists(runningJsonPath))
            {
                File.Delete(runningJsonPath);
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components = null;
    }
}

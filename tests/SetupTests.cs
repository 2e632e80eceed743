using Meziantou.Framework.Win32.Lsa;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelsaBex.API;
using VelsaBex.Console;
using Xunit;

namespace VelsaBex.Tests
{
    /// <summary>
    /// The setup dialog as a user fills it in, the uninstall, and what both leave on the node.
    /// </summary>
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// Windows reads AutoAdminLogon, DefaultDomainName and DefaultUserName under this key to
        /// log a user on automatically; the password goes to LSA private data as DefaultPassword.
        /// </summary>
        private const string Winlogon = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        private static readonly string TaskFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler", "VelsaBex");

        private readonly string queue = Node.NewFolder();
        private readonly string project;

        public SetupTests()
        {
            project = Path.Combine(queue, "start.rvt");
            File.WriteAllText(project, "");
            File.Delete(Node.CallsLog);
            // The uninstall branch of Start returns before any settings load or dialog, and clears
            // what earlier tests saved.
            Program.Start(new[] { "uninstall" });
            // As at the program's start, the default settings are written before the dialog opens.
            new AppLogger();
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        }

        private static T Field<T>(StartupSettings form, string name)
        {
            // GetField gives null for a control name the form does not have, and GetValue then
            // throws a NullReferenceException here.
            return (T)typeof(StartupSettings).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static StartupSettings Open(bool isFirstTimeSetup)
        {
            var form = new StartupSettings(isFirstTimeSetup);
            // Shown but not run: Button.PerformClick only clicks a visible, enabled button, and no
            // message loop is needed for that.
            form.Show();
            return form;
        }

        private StartupSettings Fill(string exe, string startupArgs)
        {
            StartupSettings form = Open(true);
            Field<TextBox>(form, "queueNametb").Text = queue;
            Field<TextBox>(form, "exetb").Text = exe;
            Field<TextBox>(form, "startupArgstb").Text = startupArgs;
            Field<TextBox>(form, "domainNametb").Text = "RENDERFARM";
            Field<TextBox>(form, "userNametb").Text = "render";
            Field<TextBox>(form, "passwordtb").Text = "s3cret";
            return form;
        }

        private static JToken Ok(StartupSettings form)
        {
            // OK saves to appsettings.json, whose AppSettings section is returned for the asserts.
            Field<Button>(form, "okbtn").PerformClick();
            return JObject.Parse(File.ReadAllText(Node.SettingsFile))["AppSettings"];
        }

        [Fact]
        public void First_run_saves_the_settings_the_auto_logon_the_password_and_the_logon_task()
        {
            JToken saved = Ok(Fill(Node.Revit, project));

            Assert.Equal(queue, (string)saved["QueueName"]);
            Assert.Equal(Node.Revit, (string)saved["ExecFile"]);
            Assert.Equal(project, (string)saved["StartUpArg"]);
            // ServerType follows from the exe: Revit.exe gives Revit, and acad.exe gives AutoCAD.
            Assert.Equal("Revit", (string)saved["ServerType"]);
            Assert.Equal("1", Registry.GetValue(Winlogon, "AutoAdminLogon", null));
            Assert.Equal("RENDERFARM", Registry.GetValue(Winlogon, "DefaultDomainName", null));
            Assert.Equal("render", Registry.GetValue(Winlogon, "DefaultUserName", null));
            Assert.Equal("s3cret", LsaPrivateData.GetValue("DefaultPassword"));
            Assert.Contains("Trigger: Logon", File.ReadAllLines(TaskFile));
            Assert.Contains("Action: " + Path.Combine(Node.Bin, "VelsaBex.exe"), File.ReadAllLines(TaskFile));
        }

        [Fact]
        public void The_dialog_checks_its_fields_and_saves_the_restart_time_in_24_hours()
        {
            StartupSettings form = Fill(Node.Revit, project);
            Button ok = Field<Button>(form, "okbtn");
            Label error = Field<Label>(form, "errorlbl");
            Field<TextBox>(form, "queueNametb").Text = Path.Combine(queue, "missing");
            Assert.False(ok.Enabled);
            // A missing queue folder disables OK; emptying the startup arguments then changes the
            // message shown.
            Assert.Equal("Directory does not exist", error.Text);
            Field<TextBox>(form, "startupArgstb").Text = "";
            Assert.Equal("Startup Arguments are required", error.Text);

            Field<TextBox>(form, "queueNametb").Text = queue;
            Field<TextBox>(form, "exetb").Text = Node.Acad;
            // OK is expected to be enabled once the exe is AutoCAD's, even though the startup
            // arguments are still empty.
            Assert.True(ok.Enabled);
            Field<CheckBox>(form, "autoRestartcb").Checked = true;
            Field<NumericUpDown>(form, "hourdd").Value = 3;
            Field<NumericUpDown>(form, "minutedd").Value = 15;
            Field<ListBox>(form, "ampmdd").SelectedItem = "PM";
            JToken saved = Ok(form);
            // 3:15 PM is saved in 24-hour time as 15:15:00.
            Assert.Equal("15:15:00", (string)saved["RestartTime"]);
            Assert.Equal("AutoCAD", (string)saved["ServerType"]);

            form = Fill(Node.Revit, project);
            Field<CheckBox>(form, "autoRestartcb").Checked = true;
            Field<NumericUpDown>(form, "hourdd").Value = 12;
            // Hour 12 with the dialog's defaults for minute and AM/PM is expected as midnight,
            // 00:00:00, as 12 AM reads in 24-hour time.
            Assert.Equal("00:00:00", (string)Ok(form)["RestartTime"]);
        }

        [Fact]
        public void Editing_reopens_the_dialog_with_the_saved_values()
        {
            Ok(Fill(Node.Revit, project));

            // Opened for editing, the dialog fills every field from what the first save stored,
            // the password included.
            StartupSettings form = Open(false);

            Assert.Equal(queue, Field<TextBox>(form, "queueNametb").Text);
            Assert.Equal(Node.Revit, Field<TextBox>(form, "exetb").Text);
            Assert.Equal(project, Field<TextBox>(form, "startupArgstb").Text);
            Assert.Equal("RENDERFARM", Field<TextBox>(form, "domainNametb").Text);
            Assert.Equal("render", Field<TextBox>(form, "userNametb").Text);
            Assert.Equal("s3cret", Field<TextBox>(form, "passwordtb").Text);
        }

        [Fact]
        public void Uninstall_removes_the_values_files_task_and_firewall_rule()
        {
            Ok(Fill(Node.Revit, project));
            // running.json and the Activity folder are created so the uninstall has them to
            // remove.
            File.WriteAllText(Path.Combine(Node.Bin, "running.json"), "{}");
            Directory.CreateDirectory(Path.Combine(Node.Bin, "Activity"));

            Program.Start(new[] { "uninstall" });

            Assert.Null(Registry.GetValue(Winlogon, "AutoAdminLogon", null));
            Assert.Null(Registry.GetValue(Winlogon, "DefaultDomainName", null));
            Assert.Null(Registry.GetValue(Winlogon, "DefaultUserName", null));
            Assert.Null(LsaPrivateData.GetValue("DefaultPassword"));
            Assert.False(Directory.Exists(Path.Combine(Node.Bin, "Activity")));
            Assert.False(File.Exists(Node.SettingsFile));
            Assert.False(File.Exists(Path.Combine(Node.Bin, "running.json")));
            Assert.False(File.Exists(TaskFile));
            Assert.Contains("netsh \"advfirewall\" \"firewall\" \"delete\" \"rule\" \"name=VelsaBex\"", Node.Calls());
        }
    }
}

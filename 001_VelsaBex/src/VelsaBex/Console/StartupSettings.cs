/*
 * Collects server settings and Windows logon credentials in a dialog, checks them as the user
 * edits, and on OK stores them for unattended startup. The text-change handlers show a message and
 * recompute whether OK is enabled through VerifyInputs. okbtn_Click copies the control values into
 * static fields, builds an AppSettings object, passes it to Constants and writes appsettings.json,
 * then calls Addkeys and AddScheduledTask in that order. Those two are static and read the
 * credentials from the static fields set just before them, prompting on the console when a value
 * is empty.
 */
using VelsaBex.API;
using Meziantou.Framework.Win32.Lsa;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace VelsaBex.Console
{
    /// <summary>
    /// Setup form for the remote job server. On OK it saves the settings, writes the Winlogon
    /// auto-logon values, stores the password as LSA private data and registers a logon task that
    /// starts VelsaBex.exe.
    /// </summary>
    public class StartupSettings : Form
    {
        /// <summary>
        /// Public static fields that okbtn_Click fills with the last submitted values, so other
        /// classes can read them without a form instance; _hostIP and _resourceGroup are never
        /// assigned in this class and are saved as whatever they hold.
        /// </summary>
        public static string _serverName = "";
        public static string _queueName = "";
        public static string _startUpArg = "";
        public static string _execFile = "";
        public static string _maxFailedJobs = "";
        public static string _restartTime = "";
        public static string _hostIP = "";
        public static string _resourceGroup = "";

        /// <summary>
        /// The credentials are static so the static Addkeys can read them; okbtn_Click must assign
        /// them before calling it.
        /// </summary>
        private static string _password = "";
        private static string _domain = "";
        private static string _userName = "";
        private string _serverType = "";

        private GroupBox userInfogb;
        private Button peekbtn;
        private TextBox passwordtb;
        private Label passwordlbl;
        private TextBox userNametb;
        private Label userNamelbl;
        private TextBox domainNametb;
        private Label domainNamelbl;
        private Label errorlbl;
        private Label label1;
        private GroupBox startupSettingsgb;
        private NumericUpDown failedJobsdd;
        private ListBox ampmdd;
        private Button exebtn;
        private CheckBox autoRestartcb;
        private NumericUpDown minutedd;
        private Label restartTimelbl;
        private Button startupArgsbtn;
        private Button queueNamebtn;
        private NumericUpDown hourdd;
        private TextBox exetb;
        private TextBox startupArgstb;
        private TextBox queueNametb;
        private TextBox serverNametb;
        private Label maxFailedJobslbl;
        private Label execlbl;
        private Label startupArglbl;
        private Label queueNamelbl;
        private Label serverNamelbl;
        private Button okbtn;
        private OpenFileDialog startupArgFileDialog;
        private FolderBrowserDialog dispatchQueueFolderDialog;
        private OpenFileDialog exeFileDialog;
        private ToolTip dispatchQueueBTNToolTip;
        private ToolTip serverNameToolTip;
        private ToolTip dispatchQueueToolTip;
        private ToolTip startupArgsToolTip;
        private ToolTip maxFailedJobsToolTip;
        private ToolTip restartTimeToolTip;

        private ToolTip userInfoToolTip;

        private ToolTip startupArgsBTNToolTip;
        private ToolTip exeBTNToolTip;
        private IContainer components = null;

        /// <summary>
        /// When IsFirstTimeSetup is true, the designer defaults stay in place: sample paths and the
        /// machine name. Assigning Text here fires the TextChanged handlers, so the error label and
        /// the OK button state are recomputed as each field is filled.
        /// </summary>
        public StartupSettings(bool IsFirstTimeSetup)
        {
            InitializeComponent();
            if (!IsFirstTimeSetup)
            {
                AppSettings settings = new AppSettings();
                // LoadSettings is given the appsettings.json path next to the executable; a null
                // result means no usable saved settings, and only the server name is then
                // prefilled.
                AppSettings _settings = settings.LoadSettings(AppDomain.CurrentDomain.BaseDirectory + "\\appsettings.json");
                if (_settings != null)
                {
                    string registryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
                    string DefaultDomainNamestr = "DefaultDomainName";
                    string DefaultUserNamestr = "DefaultUserName";
                    string DefaultPasswordstr = "DefaultPassword";

                    serverNametb.Text = _settings.ServerName;
                    queueNametb.Text = _settings.QueueName;
                    startupArgstb.Text = _settings.StartUpArg;
                    exetb.Text = _settings.ExecFile;
                    // MaxFailedJobs is stored as text and parsed back to a number here; the
                    // spinner accepts 0 to 5.
                    failedJobsdd.Value = int.Parse(_settings.MaxFailedJobs);

                    // The credential fields are filled from the same Winlogon values and LSA entry
                    // that Addkeys writes, so reopening the form shows what auto-logon will use.
                    domainNametb.Text = Registry.GetValue(registryKey, DefaultDomainNamestr, null).ToString();
                    userNametb.Text = Registry.GetValue(registryKey, DefaultUserNamestr, null).ToString();
                    passwordtb.Text = LsaPrivateData.GetValue(DefaultPasswordstr);
                }
                else
                {
                    serverNametb.Text = Environment.MachineName;
                }
            }
        }

        private void okbtn_Click(object sender, EventArgs e)
        {
            Application.Exit();
            _serverName = serverNametb.Text;
            _queueName = queueNametb.Text;
            _startUpArg = startupArgstb.Text;
            _execFile = exetb.Text;
            _maxFailedJobs = failedJobsdd.Value.ToString();
            _restartTime = GetTime();

            _domain = domainNametb.Text;
            _userName = userNametb.Text;
            _password = passwordtb.Text;
            // The server type is chosen only by whether the executable path contains acad.exe; any
            // other path gets the second type string.
            if (_execFile.Contains("acad.exe"))
            {
                _serverType = "AutoCAD";
            }
            else
            {
                _serverType = "Revit";
            }

            // SessionCount, MaxDarkTime, RefreshInterval and StartupTime are fixed here; the form
            // has no controls for them. RestartTime is null when automatic restart is unchecked.
            AppSettings appSettings = new AppSettings()
            {
                ServerName = _serverName,
                ServerType = _serverType,
                QueueName = _queueName,
                SessionCount = "2",
                StartUpArg = _startUpArg,
                ExecFile = _execFile,
                MaxFailedJobs = _maxFailedJobs,
                RestartTime = _restartTime,
                MaxDarkTime = "10",
                RefreshInterval = "15",
                HostIP = _hostIP,
                ResourceGroup = _resourceGroup,
                StartupTime = "0"
            };
            // The settings are registered in memory before being written to disk, so code that
            // reads Constants sees them even if the file write below throws.
            Constants.SetAppSettings(appSettings);
            WriteFile("appsettings", appSettings, "json");

            // Credentials must be in place before the logon task is registered, because the task
            // only runs after a user logs on.
            Addkeys();
            AddScheduledTask();
        }

        /// <summary>
        /// Each Winlogon value is written only when it is missing, so an existing domain or user
        /// name is kept even if the form holds a different one. Example: DefaultUserName already
        /// set to one account and the form naming another leaves the registry unchanged.
        /// </summary>
        private static void Addkeys()
        {
            string registryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
            string AutoAdminLogonstr = "AutoAdminLogon";
            string DefaultDomainNamestr = "DefaultDomainName";
            string DefaultUserNamestr = "DefaultUserName";
            string DefaultPasswordstr = "DefaultPassword";
            string AutoAdminLogonvalue = "1";

            // AutoAdminLogon is created as "1" only when absent; an existing value, including "0",
            // is left as it is.
            if (Registry.GetValue(registryKey, AutoAdminLogonstr, null) == null)
            {
                Registry.SetValue(registryKey, AutoAdminLogonstr, AutoAdminLogonvalue);
            }

            if (Registry.GetValue(registryKey, DefaultDomainNamestr, null) == null)
            {
                // An empty form field falls back to a console prompt, which only works when a
                // console is attached.
                if (_domain == null || _domain == "")
                {
                    System.Console.WriteLine("Enter the domain name:");
                    _domain = System.Console.ReadLine();
                }
                Registry.SetValue(registryKey, DefaultDomainNamestr, _domain);
            }

            if (Registry.GetValue(registryKey, DefaultUserNamestr, null) == null)
            {
                if (_userName == null || _userName == "")
                {
                    System.Console.WriteLine("Enter the user name:");
                    _userName = System.Console.ReadLine();
                }
                Registry.SetValue(registryKey, DefaultUserNamestr, _userName);
            }

            // The password is written when the LSA entry is missing or empty, or when the form
            // password is empty, in which case it is read from the console first. A non-empty form
            // password therefore replaces the stored one only when the stored one is missing or
            // empty.
            if (LsaPrivateData.GetValue(DefaultPasswordstr) == null || LsaPrivateData.GetValue(DefaultPasswordstr) == "" || _password == "")
            {
                if (_password == null || _password == "")
                {
                    System.Console.WriteLine("Enter the password:");
                    _password = ReadPassword();
                }
                LsaPrivateData.SetValue(DefaultPasswordstr, _password);
            }
        }

        /// <summary>
        /// Registers a task that runs VelsaBex.exe from the base directory at any user logon with
        /// the highest run level. If a task with this name exists anywhere in the task folders,
        /// nothing is changed.
        /// </summary>
        private static void AddScheduledTask()
        {
            string strTaskName = "VelsaBex";
            using (TaskService ts = new TaskService())
            {
                // The second argument searches subfolders too, so a same-named task in any folder
                // stops registration.
                if (ts.FindTask(strTaskName, true) != null)
                {
                    return;
                }
            }

            // Create a new task definition and assign properties
            TaskDefinition td = TaskService.Instance.NewTask();
            td.RegistrationInfo.Author = "GarbeRen";
            td.RegistrationInfo.Description = "Auto starts GarbeRen Remote Manager after auto login";
            td.Triggers.Add(new LogonTrigger());
            td.Actions.Add(new ExecAction(AppDomain.CurrentDomain.BaseDirectory + "VelsaBex.exe", null, null));
            td.Principal.RunLevel = TaskRunLevel.Highest;

            // Register the task in the root folder
            TaskService.Instance.RootFolder.RegisterTaskDefinition(strTaskName, td);
        }

        /// <summary>
        /// Reads a password from the console without echoing it: each key adds its character and
        /// prints an asterisk, and Backspace removes the last character and erases one asterisk.
        /// Enter ends input and is not added. Example: typing a, b, Backspace, c, Enter returns
        /// "ac".
        /// </summary>
        private static string ReadPassword()
        {
            string pass = "";
            ConsoleKeyInfo key;
            do
            {
                key = System.Console.ReadKey(true);
                if (key.Key != ConsoleKey.Backspace && key.Key != ConsoleKey.Enter)
                {
                    pass += key.KeyChar;
                    System.Console.Write("*");
                }
                else
                {
                    // Backspace on an empty password is ignored, so it never erases output that
                    // came before the prompt.
                    if (key.Key == ConsoleKey.Backspace && pass.Length > 0)
                    {
                        pass = pass.Substring(0, (pass.Length - 1));
                        // Backspace, space, backspace moves the cursor back, blanks the asterisk
                        // and leaves the cursor in its place.
                        System.Console.Write("\b \b");
                    }
                }
            }
            // Stops Receving Keys Once Enter is Pressed
            while (key.Key != ConsoleKey.Enter);
            System.Console.WriteLine();
            return pass;
        }

        /// <summary>
        /// Non-null data is cast to AppSettings and serialized; with null data, _output is written
        /// instead. The text goes to a .txt file first, then replaces fileName.ext, so the target
        /// is only touched after the new content is on disk.
        /// </summary>
        private static void WriteFile(string fileName, object data, string ext, string _output = "")
        {
            string output = "";
            if (data != null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string directory = Path.GetDirectoryName(assembly.Location);
                output = AppSettings.SerializedAppSettings(data as AppSettings, directory);
            }
            else
            {
                output = _output;
            }

            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\" + fileName + ".txt", output);
            string filename = AppDomain.CurrentDomain.BaseDirectory + fileName + "." + ext;
            // File.Move throws if the destination exists, so the old file is deleted first.
            if (File.Exists(filename)) File.Delete(filename);
            File.Move(AppDomain.CurrentDomain.BaseDirectory + fileName + ".txt", AppDomain.CurrentDomain.BaseDirectory + fileName + "." + ext);
        }

        /// <summary>
        /// The folder dialog runs on its own STA thread, and Join blocks the UI thread until it
        /// closes; the selected path is read only after that. Assigning it fires
        /// queueNametb_TextChanged, which checks it again.
        /// </summary>
        private void queueNamebtn_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(() => dispatchQueueFolderDialog.ShowDialog());
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            queueNametb.Text = dispatchQueueFolderDialog.SelectedPath;
        }

        private void startupArgsbtn_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(() => startupArgFileDialog.ShowDialog());
            // The filter is set before Start, so it is in place when the dialog opens on the other
            // thread.
            startupArgFileDialog.Filter = "Revit Project Files|*.rvt*";
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            startupArgstb.Text = startupArgFileDialog.FileName;
        }

        private void exebtn_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(() => exeFileDialog.ShowDialog());
            exeFileDialog.Filter = "Executable Files|*.exe*";
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            exetb.Text = exeFileDialog.FileName;
        }

        /// <summary>
        /// The restart time controls are shown only while automatic restart is checked; GetTime
        /// ignores them otherwise.
        /// </summary>
        private void autoRestartcb_CheckedChanged(object sender, EventArgs e)
        {
            if (autoRestartcb.Checked)
            {
                restartTimelbl.Visible = true;
                hourdd.Visible = true;
                minutedd.Visible = true;
                ampmdd.Visible = true;
            }
            else
            {
                restartTimelbl.Visible = false;
                hourdd.Visible = false;
                minutedd.Visible = false;
                ampmdd.Visible = false;
            }
        }

        /// <summary>
        /// Only the three path text boxes call this through their TextChanged handlers, so editing
        /// the server name alone does not change whether OK is enabled.
        /// </summary>
        private void CheckAvailability()
        {
            bool valid = VerifyInputs();
            this.okbtn.Enabled = valid;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only that message shows.
        /// Emptiness checks come before existence checks. Both startup argument checks are skipped
        /// when the executable path contains acad.exe.
        /// </summary>
        private bool VerifyInputs()
        {
            if (serverNametb.Text == "")
            {
                ShowError("Server Name is required");
                return false;
            }
            if (queueNametb.Text == "")
            {
                ShowError("Queue Name is required");
                return false;
            }
            if (startupArgstb.Text == "" && !exetb.Text.Contains("acad.exe"))
            {
                ShowError("Startup Arguments are required");
                return false;
            }
            if (exetb.Text == "")
            {
                ShowError("Executable file is required");
                return false;
            }
            if (!Directory.Exists(queueNametb.Text))
            {
                ShowError("Directory does not exist");
                return false;
            }
            if (!File.Exists(exetb.Text))
            {
                ShowError("Executable file does not exist");
                return false;
            }
            if (!File.Exists(startupArgstb.Text) && !exetb.Text.Contains("acad.exe"))
            {
                ShowError("Startup Arguments file does not exist");
                return false;
            }

            return true;
        }

        /// <summary>
        /// errorlbl is the single error slot, so each message replaces the one before it.
        /// </summary>
        private void ShowError(string message)
        {
            errorlbl.Text = message;
        }

        private void queueNametb_MouseClick(object sender, MouseEventArgs e)
        {
            this.dispatchQueueToolTip.Show("Select the folder where the queue will be stored", this.queueNametb);
        }

        /// <summary>
        /// Shows the matching message for the queue folder, then recomputes OK; a later failing
        /// check in VerifyInputs can overwrite this message.
        /// </summary>
        private void queueNametb_TextChanged(object sender, EventArgs e)
        {
            if (queueNametb.Text != "")
            {
                if (Directory.Exists(queueNametb.Text))
                {
                    ShowError("");
                }
                else
                {
                    ShowError("Directory does not exist");
                }
            }
            else
            {
                ShowError("Queue Name is required");
            }
            CheckAvailability();
        }

        private void domaintb_MouseClick(object sender, MouseEventArgs e)
        {
            this.userInfoToolTip.Show("Domain name for the machine", this.domainNametb);
        }

        private void userNametb_MouseClick(object sender, MouseEventArgs e)
        {
            this.userInfoToolTip.Show("Username for the PC", this.userNametb);
        }

        private void passwordtb_MouseClick(object sender, MouseEventArgs e)
        {
            this.userInfoToolTip.Show("Password for the username entered", this.passwordtb);
        }

        private void exetb_MouseClick(object sender, MouseEventArgs e)
        {
            this.exeBTNToolTip.Show("Select the executable file for the Autodesk product", this.exetb);
        }

        private void startupArgstb_MouseClick(object sender, MouseEventArgs e)
        {
            this.startupArgsToolTip.Show("Select the file for the project wished to open at session start (Revit only)", this.startupArgstb);
        }

        private void startupArgstb_TextChanged(object sender, EventArgs e)
        {
            // With an acad.exe executable, startup arguments are forced empty. Clearing the text
            // raises this handler once more, and that pass makes no further change, so it ends
            // there.
            if (exetb.Text.Contains("acad.exe"))
            {
                startupArgstb.Text = "";
                ShowError("");
            }
            else
            {
                if (startupArgstb.Text != "")
                {
                    if (File.Exists(startupArgstb.Text))
                    {
                        ShowError("");
                    }
                    else
                    {
                        ShowError("File does not exist");
                    }
                }
                else
                {
                    ShowError("Startup Arguments are required");
                }
            }
            CheckAvailability();
        }

        /// <summary>
        /// An existing executable path switches the startup argument controls: paths containing
        /// acad.exe clear and disable them, others enable them. A path that does not exist leaves
        /// their state as it was.
        /// </summary>
        private void exetb_TextChanged(object sender, EventArgs e)
        {
            if (exetb.Text != "")
            {
                if (File.Exists(exetb.Text))
                {
                    ShowError("");
                    if (exetb.Text.Contains("acad.exe"))
                    {
                        startupArgstb.Text = "";
                        startupArgstb.Enabled = false;
                        startupArgsbtn.Enabled = false;
                    }
                    else
                    {
                        startupArgstb.Enabled = true;
                        startupArgsbtn.Enabled = true;
                    }
                }
                else
                {
                    ShowError("File does not exist");
                }
            }
            else
            {
                ShowError("Startup Arguments are required");
            }
            CheckAvailability();
        }

        /// <summary>
        /// Keeps the static value in step with the spinner; okbtn_Click assigns it again anyway.
        /// </summary>
        private void failedJobsdd_ValueChanged(object sender, EventArgs e)
        {
            _maxFailedJobs = failedJobsdd.Value.ToString();
        }

        /// <summary>
        /// PasswordChar '\0' shows the text plainly only while the button is held; MouseUp masks it
        /// again.
        /// </summary>
        private void peekbtn_MouseDown(object sender, MouseEventArgs e)
        {
            passwordtb.PasswordChar = '\0';
        }

        private void peekbtn_MouseUp(object sender, MouseEventArgs e)
        {
            passwordtb.PasswordChar = '*';
        }

        /// <summary>
        /// Selecting AM on load ensures GetTime never reads a null SelectedItem.
        /// </summary>
        private void StartupSettings_Load(object sender, EventArgs e)
        {

            ampmdd.SelectedIndex = 0;

        }

        /// <summary>
        /// Converts the 12-hour picker to a 24-hour "HH:mm:00" string, or returns null when
        /// automatic restart is off. Examples: 3:30 PM gives "15:30:00", 12:15 AM gives "00:15:00",
        /// 7:05 AM gives "07:05:00".
        /// </summary>
        private string GetTime()
        {
            //only runs when auto restart has been checked
            if (autoRestartcb.Checked == false)
            {
                return null;
            }

            string hours = "0";
            string minutes = "0";

            // Typed fractional values are rounded half away from zero and written back, so the
            // hour is a whole number before formatting; for example, 2.5 becomes 3.
            hourdd.Value = Math.Round(hourdd.Value, 0, MidpointRounding.AwayFromZero);
            minutedd.Value = Math.Round(minutedd.Value, 0, MidpointRounding.AwayFromZero);

            //sets the value based on the am/pm selector
            if (ampmdd.SelectedItem.ToString() == "PM")
            {
                // 12 PM stays 12, and other PM hours add 12, so 1 PM becomes 13.
                hours = (hourdd.Value == 12 ? hourdd.Value : hourdd.Value + 12).ToString();
            }
            else
            {
                if (hourdd.Value == 12)
                {
                    hours = "00";
                }
                else
                {
                    hours = hourdd.Value.ToString();
                }
            }

            //passes the hours along
            if (hourdd.Value < 10 && (int.Parse(hours) < 10))
            {
                // Pads single-digit AM hours, for example 7 becomes "07". PM hours are already two
                // digits, and the "00" for 12 AM is not padded again because hourdd is 12 there.
                hours = "0" + hourdd.Value.ToString();
            }

            // Minutes below 10 get a leading zero; the spinner steps by 15, but any typed value
            // from 0 to 59 is formatted the same way.
            if (minutedd.Value < 10)
            {
                minutes = "0" + minutedd.Value.ToString();
            }
            else
            {
                minutes = minutedd.Value.ToString();
            }

            string time = hours + ":" + minutes + ":00";
            return time;
        }

        /// <summary>
        /// Disposes the components container, which owns the tooltips created with it; the controls
        /// are disposed by the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires every event handler. OK starts disabled and is enabled only
        /// by CheckAvailability. The restart time controls start hidden, failed jobs defaults to 3
        /// with a maximum of 5, and the minute spinner steps by 15 up to 59.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            userInfogb = new System.Windows.Forms.GroupBox();
            peekbtn = new System.Windows.Forms.Button();
            passwordtb = new System.Windows.Forms.TextBox();
            passwordlbl = new System.Windows.Forms.Label();
            userNametb = new System.Windows.Forms.TextBox();
            userNamelbl = new System.Windows.Forms.Label();
            domainNametb = new System.Windows.Forms.TextBox();
            domainNamelbl = new System.Windows.Forms.Label();
            errorlbl = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            startupSettingsgb = new System.Windows.Forms.GroupBox();
            failedJobsdd = new System.Windows.Forms.NumericUpDown();
            ampmdd = new System.Windows.Forms.ListBox();
            exebtn = new System.Windows.Forms.Button();
            autoRestartcb = new System.Windows.Forms.CheckBox();
            minutedd = new System.Windows.Forms.NumericUpDown();
            restartTimelbl = new System.Windows.Forms.Label();
            startupArgsbtn = new System.Windows.Forms.Button();
            queueNamebtn = new System.Windows.Forms.Button();
            hourdd = new System.Windows.Forms.NumericUpDown();
            exetb = new System.Windows.Forms.TextBox();
            startupArgstb = new System.Windows.Forms.TextBox();
            queueNametb = new System.Windows.Forms.TextBox();
            serverNametb = new System.Windows.Forms.TextBox();
            maxFailedJobslbl = new System.Windows.Forms.Label();
            execlbl = new System.Windows.Forms.Label();
            startupArglbl = new System.Windows.Forms.Label();
            queueNamelbl = new System.Windows.Forms.Label();
            serverNamelbl = new System.Windows.Forms.Label();
            okbtn = new System.Windows.Forms.Button();
            startupArgFileDialog = new System.Windows.Forms.OpenFileDialog();
            dispatchQueueFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            exeFileDialog = new System.Windows.Forms.OpenFileDialog();
            dispatchQueueBTNToolTip = new System.Windows.Forms.ToolTip(components);
            serverNameToolTip = new System.Windows.Forms.ToolTip(components);
            dispatchQueueToolTip = new System.Windows.Forms.ToolTip(components);
            startupArgsToolTip = new System.Windows.Forms.ToolTip(components);
            maxFailedJobsToolTip = new System.Windows.Forms.ToolTip(components);
            restartTimeToolTip = new System.Windows.Forms.ToolTip(components);
            userInfoToolTip = new System.Windows.Forms.ToolTip(components);
            startupArgsBTNToolTip = new System.Windows.Forms.ToolTip(components);
            exeBTNToolTip = new System.Windows.Forms.ToolTip(components);
            userInfogb.SuspendLayout();
            startupSettingsgb.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)failedJobsdd).BeginInit();
            ((System.ComponentModel.ISupportInitialize)minutedd).BeginInit();
            ((System.ComponentModel.ISupportInitialize)hourdd).BeginInit();
            SuspendLayout();
            // 
            // userInfogb
            // 
            userInfogb.Controls.Add(peekbtn);
            userInfogb.Controls.Add(passwordtb);
            userInfogb.Controls.Add(passwordlbl);
            userInfogb.Controls.Add(userNametb);
            userInfogb.Controls.Add(userNamelbl);
            userInfogb.Controls.Add(domainNametb);
            userInfogb.Controls.Add(domainNamelbl);
            userInfogb.Location = new System.Drawing.Point(6, 196);
            userInfogb.Name = "userInfogb";
            userInfogb.Size = new System.Drawing.Size(727, 105);
            userInfogb.TabIndex = 6;
            userInfogb.TabStop = false;
            userInfogb.Text = "User Information";
            // 
            // peekbtn
            // 
            peekbtn.Location = new System.Drawing.Point(647, 68);
            peekbtn.Name = "peekbtn";
            peekbtn.Size = new System.Drawing.Size(47, 22);
            peekbtn.TabIndex = 7;
            peekbtn.Text = "Peek";
            peekbtn.UseVisualStyleBackColor = true;
            peekbtn.MouseDown += new MouseEventHandler(peekbtn_MouseDown);
            peekbtn.MouseUp += new MouseEventHandler(peekbtn_MouseUp);
            // 
            // passwordtb
            // 
            passwordtb.Location = new System.Drawing.Point(153, 68);
            passwordtb.Name = "passwordtb";
            passwordtb.PasswordChar = '*';
            passwordtb.Size = new System.Drawing.Size(541, 22);
            passwordtb.TabIndex = 25;
            userInfoToolTip.SetToolTip(passwordtb, "Password for the username entered");
            passwordtb.MouseClick += new MouseEventHandler(passwordtb_MouseClick);
            // 
            // passwordlbl
            // 
            passwordlbl.AutoSize = true;
            passwordlbl.Location = new System.Drawing.Point(-3, 71);
            passwordlbl.Name = "passwordlbl";
            passwordlbl.Padding = new Padding(10, 0, 0, 10);
            passwordlbl.Size = new System.Drawing.Size(80, 26);
            passwordlbl.TabIndex = 24;
            passwordlbl.Text = "Password:";
            // 
            // userNametb
            // 
            userNametb.Location = new System.Drawing.Point(153, 45);
            userNametb.Name = "userNametb";
            userNametb.Size = new System.Drawing.Size(541, 22);
            userNametb.TabIndex = 23;
            userInfoToolTip.SetToolTip(userNametb, "Username for the PC");
            userNametb.MouseClick += new MouseEventHandler(userNametb_MouseClick);
            // 
            // userNamelbl
            // 
            userNamelbl.AutoSize = true;
            userNamelbl.Location = new System.Drawing.Point(-3, 48);
            userNamelbl.Name = "userNamelbl";
            userNamelbl.Padding = new Padding(10, 0, 0, 10);
            userNamelbl.Size = new System.Drawing.Size(89, 26);
            userNamelbl.TabIndex = 22;
            userNamelbl.Text = "User Name:";
            // 
            // domainNametb
            // 
            domainNametb.Location = new System.Drawing.Point(153, 21);
            domainNametb.Name = "domainNametb";
            domainNametb.Size = new System.Drawing.Size(541, 22);
            domainNametb.TabIndex = 21;
            userInfoToolTip.SetToolTip(domainNametb, "Domain name for the machine");
            domainNametb.MouseClick += new MouseEventHandler(domaintb_MouseClick);
            // 
            // domainNamelbl
            // 
            domainNamelbl.AutoSize = true;
            domainNamelbl.Location = new System.Drawing.Point(-3, 24);
            domainNamelbl.Name = "domainNamelbl";
            domainNamelbl.Padding = new Padding(10, 0, 0, 10);
            domainNamelbl.Size = new System.Drawing.Size(107, 26);
            domainNamelbl.TabIndex = 20;
            domainNamelbl.Text = "Domain Name:";
            // 
            // errorlbl
            // 
            errorlbl.AutoSize = true;
            errorlbl.ForeColor = System.Drawing.Color.Red;
            errorlbl.Location = new System.Drawing.Point(12, 333);
            errorlbl.Name = "errorlbl";
            errorlbl.Size = new System.Drawing.Size(0, 16);
            errorlbl.TabIndex = 5;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.ForeColor = System.Drawing.Color.Red;
            label1.Location = new System.Drawing.Point(12, 333);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 16);
            label1.TabIndex = 3;
            // 
            // startupSettingsgb
            // 
            startupSettingsgb.Controls.Add(failedJobsdd);
            startupSettingsgb.Controls.Add(ampmdd);
            startupSettingsgb.Controls.Add(exebtn);
            startupSettingsgb.Controls.Add(autoRestartcb);
            startupSettingsgb.Controls.Add(minutedd);
            startupSettingsgb.Controls.Add(restartTimelbl);
            startupSettingsgb.Controls.Add(startupArgsbtn);
            startupSettingsgb.Controls.Add(queueNamebtn);
            startupSettingsgb.Controls.Add(hourdd);
            startupSettingsgb.Controls.Add(exetb);
            startupSettingsgb.Controls.Add(startupArgstb);
            startupSettingsgb.Controls.Add(queueNametb);
            startupSettingsgb.Controls.Add(serverNametb);
            startupSettingsgb.Controls.Add(maxFailedJobslbl);
            startupSettingsgb.Controls.Add(execlbl);
            startupSettingsgb.Controls.Add(startupArglbl);
            startupSettingsgb.Controls.Add(queueNamelbl);
            startupSettingsgb.Controls.Add(serverNamelbl);
            startupSettingsgb.Location = new System.Drawing.Point(6, 7);
            startupSettingsgb.Name = "startupSettingsgb";
            startupSettingsgb.Size = new System.Drawing.Size(734, 183);
            startupSettingsgb.TabIndex = 2;
            startupSettingsgb.TabStop = false;
            startupSettingsgb.Text = "Startup Settings";
            // 
            // failedJobsdd
            // 
            failedJobsdd.Location = new System.Drawing.Point(153, 128);
            failedJobsdd.Maximum = new decimal(new int[] { 5, 0, 0, 0 });
            failedJobsdd.Name = "failedJobsdd";
            failedJobsdd.Size = new System.Drawing.Size(40, 22);
            failedJobsdd.TabIndex = 19;
            failedJobsdd.Value = new decimal(new int[] { 3, 0, 0, 0 });
            failedJobsdd.ValueChanged += new System.EventHandler(failedJobsdd_ValueChanged);
            // 
            // ampmdd
            // 
            ampmdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            ampmdd.FormattingEnabled = true;
            ampmdd.ItemHeight = 18;
            ampmdd.Items.AddRange(new object[] { "AM", "PM" });
            ampmdd.Location = new System.Drawing.Point(327, 154);
            ampmdd.Name = "ampmdd";
            ampmdd.Size = new System.Drawing.Size(69, 22);
            ampmdd.TabIndex = 5;
            ampmdd.Visible = false;
            // 
            // exebtn
            // 
            exebtn.Location = new System.Drawing.Point(700, 101);
            exebtn.Name = "exebtn";
            exebtn.Size = new System.Drawing.Size(27, 23);
            exebtn.TabIndex = 17;
            exebtn.Text = "...";
            exeBTNToolTip.SetToolTip(exebtn, "Select the executable file for the Autodesk product");
            exebtn.UseVisualStyleBackColor = true;
            exebtn.Click += new System.EventHandler(exebtn_Click);
            // 
            // autoRestartcb
            // 
            autoRestartcb.AutoSize = true;
            autoRestartcb.Location = new System.Drawing.Point(0, 158);
            autoRestartcb.Name = "autoRestartcb";
            autoRestartcb.Padding = new Padding(10, 0, 0, 0);
            autoRestartcb.Size = new System.Drawing.Size(144, 20);
            autoRestartcb.TabIndex = 18;
            autoRestartcb.Text = "Automatic Restart";
            autoRestartcb.UseVisualStyleBackColor = true;
            autoRestartcb.CheckedChanged += new System.EventHandler(autoRestartcb_CheckedChanged);
            // 
            // minutedd
            // 
            minutedd.Increment = new decimal(new int[] { 15, 0, 0, 0 });
            minutedd.Location = new System.Drawing.Point(285, 154);
            minutedd.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            minutedd.Name = "minutedd";
            minutedd.Size = new System.Drawing.Size(36, 22);
            minutedd.TabIndex = 4;
            minutedd.Visible = false;
            // 
            // restartTimelbl
            // 
            restartTimelbl.AutoSize = true;
            restartTimelbl.Location = new System.Drawing.Point(150, 159);
            restartTimelbl.Name = "restartTimelbl";
            restartTimelbl.Size = new System.Drawing.Size(87, 16);
            restartTimelbl.TabIndex = 6;
            restartTimelbl.Text = "Restart Time:";
            restartTimelbl.Visible = false;
            // 
            // startupArgsbtn
            // 
            startupArgsbtn.Location = new System.Drawing.Point(700, 75);
            startupArgsbtn.Name = "startupArgsbtn";
            startupArgsbtn.Size = new System.Drawing.Size(27, 23);
            startupArgsbtn.TabIndex = 16;
            startupArgsbtn.Text = "...";
            startupArgsBTNToolTip.SetToolTip(startupArgsbtn, "Select the file for the project wished to open at session start (Revit only)");
            startupArgsbtn.UseVisualStyleBackColor = true;
            startupArgsbtn.Click += new System.EventHandler(startupArgsbtn_Click);
            // 
            // queueNamebtn
            // 
            queueNamebtn.Location = new System.Drawing.Point(700, 49);
            queueNamebtn.Name = "queueNamebtn";
            queueNamebtn.Size = new System.Drawing.Size(27, 23);
            queueNamebtn.TabIndex = 15;
            queueNamebtn.Text = "...";
            dispatchQueueBTNToolTip.SetToolTip(queueNamebtn, "Select the folder where the queue will be stored");
            queueNamebtn.UseVisualStyleBackColor = true;
            queueNamebtn.Click += new System.EventHandler(queueNamebtn_Click);
            // 
            // hourdd
            // 
            hourdd.Location = new System.Drawing.Point(243, 154);
            hourdd.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            hourdd.Name = "hourdd";
            hourdd.Size = new System.Drawing.Size(36, 22);
            hourdd.TabIndex = 3;
            hourdd.Visible = false;
            // 
            // exetb
            // 
            exetb.Location = new System.Drawing.Point(153, 102);
            exetb.Name = "exetb";
            exetb.Size = new System.Drawing.Size(541, 22);
            exetb.TabIndex = 11;
            exetb.Text = "C:\\Example Path To Executable\\Revit.exe";
            startupArgsToolTip.SetToolTip(exetb, "Executable file location for Autodesk product");
            exetb.MouseClick += new MouseEventHandler(exetb_MouseClick);
            exetb.TextChanged += new System.EventHandler(exetb_TextChanged);
            // 
            // startupArgstb
            // 
            startupArgstb.Location = new System.Drawing.Point(153, 76);
            startupArgstb.Name = "startupArgstb";
            startupArgstb.Size = new System.Drawing.Size(541, 22);
            startupArgstb.TabIndex = 10;
            startupArgstb.Text = "C:\\Example Path To Startup Project.rvt";
            startupArgsToolTip.SetToolTip(startupArgstb, "Startup project location (Revit Only)");
            startupArgstb.MouseClick += new MouseEventHandler(startupArgstb_MouseClick);
            startupArgstb.TextChanged += new System.EventHandler(startupArgstb_TextChanged);
            // 
            // queueNametb
            // 
            queueNametb.Location = new System.Drawing.Point(153, 50);
            queueNametb.Name = "queueNametb";
            queueNametb.Size = new System.Drawing.Size(541, 22);
            queueNametb.TabIndex = 9;
            queueNametb.Text = "C:\\Example Path To Dispatch Queue";
            dispatchQueueToolTip.SetToolTip(queueNametb, "Dispatch queue folder location");
            queueNametb.MouseClick += new MouseEventHandler(queueNametb_MouseClick);
            queueNametb.TextChanged += new System.EventHandler(queueNametb_TextChanged);
            // 
            // serverNametb
            // 
            serverNametb.Location = new System.Drawing.Point(153, 26);
            serverNametb.Name = "serverNametb";
            serverNametb.Size = new System.Drawing.Size(541, 22);
            serverNametb.TabIndex = 8;
            serverNametb.Text = Environment.MachineName;
            serverNameToolTip.SetToolTip(serverNametb, "Enter the Device name located in System > About");
            // 
            // maxFailedJobslbl
            // 
            maxFailedJobslbl.AutoSize = true;
            maxFailedJobslbl.Location = new System.Drawing.Point(-3, 131);
            maxFailedJobslbl.Name = "maxFailedJobslbl";
            maxFailedJobslbl.Padding = new Padding(10, 0, 0, 10);
            maxFailedJobslbl.Size = new System.Drawing.Size(119, 26);
            maxFailedJobslbl.TabIndex = 5;
            maxFailedJobslbl.Text = "Max Failed Jobs:";
            // 
            // execlbl
            // 
            execlbl.AutoSize = true;
            execlbl.Location = new System.Drawing.Point(-3, 105);
            execlbl.Name = "execlbl";
            execlbl.Padding = new Padding(10, 0, 0, 10);
            execlbl.Size = new System.Drawing.Size(75, 26);
            execlbl.TabIndex = 4;
            execlbl.Text = "Exec File:";
            // 
            // startupArglbl
            // 
            startupArglbl.AutoSize = true;
            startupArglbl.Location = new System.Drawing.Point(-3, 79);
            startupArglbl.Name = "startupArglbl";
            startupArglbl.Padding = new Padding(10, 0, 0, 10);
            startupArglbl.Size = new System.Drawing.Size(92, 26);
            startupArglbl.TabIndex = 3;
            startupArglbl.Text = "Start Up Arg:";
            // 
            // queueNamelbl
            // 
            queueNamelbl.AutoSize = true;
            queueNamelbl.Location = new System.Drawing.Point(-3, 53);
            queueNamelbl.Name = "queueNamelbl";
            queueNamelbl.Padding = new Padding(10, 0, 0, 10);
            queueNamelbl.Size = new System.Drawing.Size(100, 26);
            queueNamelbl.TabIndex = 2;
            queueNamelbl.Text = "Queue Name:";
            // 
            // serverNamelbl
            // 
            serverNamelbl.AutoSize = true;
            serverNamelbl.Location = new System.Drawing.Point(-3, 29);
            serverNamelbl.Name = "serverNamelbl";
            serverNamelbl.Padding = new Padding(10, 0, 0, 10);
            serverNamelbl.Size = new System.Drawing.Size(100, 26);
            serverNamelbl.TabIndex = 1;
            serverNamelbl.Text = "Server Name:";
            // 
            // okbtn
            // 
            okbtn.Enabled = false;
            okbtn.Location = new System.Drawing.Point(554, 307);
            okbtn.Name = "okbtn";
            okbtn.Size = new System.Drawing.Size(179, 42);
            okbtn.TabIndex = 0;
            okbtn.Text = "OK";
            okbtn.UseVisualStyleBackColor = true;
            okbtn.Click += new System.EventHandler(okbtn_Click);
            // 
            // StartupSettings
            // 
            ClientSize = new System.Drawing.Size(748, 356);
            Controls.Add(userInfogb);
            Controls.Add(errorlbl);
            Controls.Add(label1);
            Controls.Add(startupSettingsgb);
            Controls.Add(okbtn);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "StartupSettings";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Application Settings";
            Load += new System.EventHandler(StartupSettings_Load);
            userInfogb.ResumeLayout(false);
            userInfogb.PerformLayout();
            startupSettingsgb.ResumeLayout(false);
            startupSettingsgb.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)failedJobsdd).EndInit();
            ((System.ComponentModel.ISupportInitialize)minutedd).EndInit();
            ((System.ComponentModel.ISupportInitialize)hourdd).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

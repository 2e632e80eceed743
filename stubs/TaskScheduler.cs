// Stand-in for Microsoft.Win32.TaskScheduler (the served package needs the Windows Task Scheduler
// service): the members that StartupSettings and MyUninstaller call. Each task is kept as a file,
// named after the task, that lists its registration, triggers, actions and run level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// The library's TaskService.Instance is a shared connection to the Windows Task Scheduler
    /// service; here no service is contacted, and tasks live as files under
    /// LocalApplicationData/TaskScheduler.
    /// </summary>
    public class TaskService : IDisposable
    {
        public static TaskService Instance { get; } = new TaskService();

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public Task FindTask(string name, bool searchAllFolders)
        {
            return File.Exists(TaskFolder.PathOf(name)) ? new Task() : null;
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    public class Task
    {
    }

    public class TaskFolder
    {
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");

        internal static string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(PathOf(path), new[]
            {
                "Author: " + definition.RegistrationInfo.Author,
                "Description: " + definition.RegistrationInfo.Description,
                "RunLevel: " + definition.Principal.RunLevel
            }
            .Concat(definition.Triggers.Select(trigger => "Trigger: " + trigger))
            .Concat(definition.Actions.Select(action => "Action: " + action)));
            return new Task();
        }

        /// <summary>
        /// The exceptionOnNotExists argument is ignored here, so deleting a missing task passes
        /// silently, whereas the library throws when that flag is true.
        /// </summary>
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            File.Delete(PathOf(name));
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public enum TaskRunLevel
    {
        Highest
    }

    public abstract class Trigger
    {
    }

    public class LogonTrigger : Trigger
    {
        public override string ToString()
        {
            return "Logon";
        }
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        private readonly string path;
        private readonly string arguments;

        /// <summary>
        /// The workingDirectory argument is dropped here, unlike the library's ExecAction, which
        /// keeps it as WorkingDirectory.
        /// </summary>
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            this.path = path;
            this.arguments = arguments;
        }

        public override string ToString()
        {
            return (path + " " + arguments).Trim();
        }
    }
}

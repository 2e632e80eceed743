using System;
using System.IO;
using System.Reflection;

namespace VelsaBex.Tests
{
    /// <summary>
    /// Where the program lies beside the tests, and the stand-ins of stubs/ with what they recorded.
    /// </summary>
    public static class Node
    {
        public static readonly string Bin = BaseDirectory();
        public static readonly string SettingsFile = Path.Combine(Bin, "appsettings.json");
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs"));
        public static readonly string Revit = Path.Combine(Stubs, "bin", "Revit.exe");
        public static readonly string Acad = Path.Combine(Stubs, "bin", "AutoCAD", "acad.exe");
        public static readonly string CallsLog = Path.Combine(Stubs, "calls.log");

        /// <summary>
        /// The base directory of a started exe ends with a separator, and the program joins file
        /// names to it; the test host gives its AppDomain one without it.
        /// </summary>
        private static string BaseDirectory()
        {
            var setup = (AppDomainSetup)typeof(AppDomain)
                .GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = setup.ApplicationBase.TrimEnd('/') + "/";
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string[] Calls()
        {
            return File.Exists(CallsLog) ? File.ReadAllLines(CallsLog) : new string[0];
        }

        /// <summary>
        /// The reboots scheduled so far: the calls of the schtasks.exe stand-in.
        /// </summary>
        public static string[] Restarts()
        {
            return Array.FindAll(Calls(), call => call.StartsWith("schtasks.exe"));
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VelsaBex" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}

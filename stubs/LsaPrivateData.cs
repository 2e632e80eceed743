// Stand-in for Meziantou.Framework.Win32.Lsa (Windows LSA private data), which is not served here:
// the values are kept as name=value lines in one file, so a later run reads what an earlier one set.
using System;
using System.IO;
using System.Linq;

namespace Meziantou.Framework.Win32.Lsa
{
    public static class LsaPrivateData
    {
        private static readonly string StoreFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lsa-private-data");

        public static string GetValue(string key)
        {
            if (!File.Exists(StoreFile)) return null;
            return File.ReadAllLines(StoreFile)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair[0] == key)
                .Select(pair => pair[1])
                .FirstOrDefault();
        }

        public static void SetValue(string key, string value)
        {
            RemoveValue(key);
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.AppendAllText(StoreFile, key + "=" + value + Environment.NewLine);
        }

        public static void RemoveValue(string key)
        {
            if (!File.Exists(StoreFile)) return;
            File.WriteAllLines(StoreFile, File.ReadAllLines(StoreFile).Where(line => !line.StartsWith(key + "=")));
        }
    }
}

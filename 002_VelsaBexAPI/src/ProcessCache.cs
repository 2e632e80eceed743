/*
 * Static, lock-guarded snapshot of the latest process list, shared by every caller. Update stores
 * a copy of the list and ignores null. GetAll and GetByStatus return new lists, but the
 * AutoDeskProcess objects inside them are shared. HasData becomes true after the first Update,
 * even with an empty list, and never resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelsaBex.API
{
    public class ProcessCache
    {
        private static readonly object _lock = new();
        private static List<AutoDeskProcess> _cachedProcesses = new();
        private static DateTime _lastUpdated = DateTime.MinValue;

        public static void Update(List<AutoDeskProcess> processes)
        {
            if (processes == null) return;
            lock (_lock)
            {
                _cachedProcesses = new List<AutoDeskProcess>(processes);
                _lastUpdated = DateTime.Now;
            }
        }

        public static List<AutoDeskProcess> GetAll()
        {
            lock (_lock)
            {
                return new List<AutoDeskProcess>(_cachedProcesses);
            }
        }

        public static List<AutoDeskProcess> GetByStatus(string status)
        {
            lock (_lock)
            {
                // Matches status case-insensitively through ToLower on both sides.
                return _cachedProcesses
                    .Where(p => p.Status.ToLower() == status.ToLower())
                    .ToList();
            }
        }

        public static bool HasData
        {
            get { lock (_lock) { return _lastUpdated != DateTime.MinValue; } }
        }
    }
}

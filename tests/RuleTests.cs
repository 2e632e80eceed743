/*
 * Checks the restart, termination and cache rules of AppCore, ProcessTools and ProcessCache
 * directly on a fixed list of three sessions, with no host. Only the restart test touches the
 * node, through the schtasks calls that Node.Restarts reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VelsaBex.API;
using VelsaBex.API.Tools;
using Xunit;

namespace VelsaBex.Tests
{
    /// <summary>
    /// The rules that the sessions, the cache and the daily restart rest on.
    /// </summary>
    public class RuleTests
    {
        private static AutoDeskProcess Session(int id, string name, string status)
        {
            return new AutoDeskProcess { ProcessId = id, ProcessName = name, Status = status };
        }

        private static readonly List<AutoDeskProcess> Sessions = new List<AutoDeskProcess>
        {
            Session(1, "Revit 2024", AutoDeskProcess.STATUS_WAITING),
            Session(2, "acad", AutoDeskProcess.STATUS_PROCESSING),
            Session(3, "Revit 2024", AutoDeskProcess.STATUS_NOT_RESPONDING)
        };

        private static int[] Ids(IEnumerable<AutoDeskProcess> sessions)
        {
            return sessions.Select(s => s.ProcessId).ToArray();
        }

        [Fact]
        public void The_restart_fires_only_within_a_minute_of_its_time_and_waits_while_a_job_is_solved()
        {
            var appCore = new AppCore();
            TimeSpan now = DateTime.Now.TimeOfDay;
            // due is 30 s past, so now lies inside its one-minute window; later is 5 min ahead and
            // past is 2 min behind, both outside it.
            TimeSpan due = now - TimeSpan.FromSeconds(30);
            TimeSpan later = now + TimeSpan.FromMinutes(5);
            TimeSpan past = now - TimeSpan.FromMinutes(2);

            // While a job is being solved, the due time is pushed a minute on; otherwise, or when
            // it is not yet due, it comes back unchanged.
            Assert.Equal(due + TimeSpan.FromMinutes(1), appCore.UpdateRestartTime(due, true));
            Assert.Equal(due, appCore.UpdateRestartTime(due, false));
            Assert.Equal(later, appCore.UpdateRestartTime(later, true));
            Assert.True(ProcessTools.VerifySolving(new List<AutoDeskProcess> { Session(4, "Revit", AutoDeskProcess.STATUS_SOLVING_LOTJOB) }));
            Assert.True(ProcessTools.VerifySolving(new List<AutoDeskProcess> { Session(5, "acad", AutoDeskProcess.STATUS_SOLVING_OPTSET) }));
            Assert.False(ProcessTools.VerifySolving(Sessions));

            int before = Node.Restarts().Length;
            // Of these four calls, only the last is expected to schedule a reboot: the first is
            // held by solving, later is not due yet, and past has left its window.
            appCore.VeryfyRestartTime(due, true);
            appCore.VeryfyRestartTime(later, false);
            appCore.VeryfyRestartTime(past, false);
            appCore.VeryfyRestartTime(due, false);

            Assert.True(SpinWait.SpinUntil(() => Node.Restarts().Length > before, 5000));
            // The pause gives any extra reboot time to be recorded before the count is checked as
            // exactly one.
            Thread.Sleep(500);
            Assert.Equal(before + 1, Node.Restarts().Length);
        }

        [Fact]
        public void Terminate_matches_sessions_by_name_id_or_status_ignoring_case()
        {
            // REVIT 2024 matches both Revit 2024 sessions whatever the case; a terminate with no
            // criterion set matches none.
            Assert.Equal(new[] { 1, 3 }, Ids(ProcessTools.FilterProcessesToKill(Sessions, new AutoDeskProcessTerminate { ProcessName = "REVIT 2024" })));
            Assert.Equal(new[] { 2 }, Ids(ProcessTools.FilterProcessesToKill(Sessions, new AutoDeskProcessTerminate { ProcessId = 2 })));
            Assert.Equal(new[] { 3 }, Ids(ProcessTools.FilterProcessesToKill(Sessions, new AutoDeskProcessTerminate { Status = "not responding" })));
            Assert.Empty(ProcessTools.FilterProcessesToKill(Sessions, new AutoDeskProcessTerminate()));
        }

        [Fact]
        public void The_cache_answers_status_queries_ignoring_case_and_keeps_its_snapshot_on_null()
        {
            ProcessCache.Update(Sessions);
            // A null update must keep the three-session snapshot, and AppCore's API query reads
            // that same static cache.
            ProcessCache.Update(null);

            Assert.Equal(new[] { 1 }, Ids(ProcessCache.GetByStatus("WAITING")));
            Assert.Equal(new[] { 2 }, Ids(new AppCore().GetADProcessesByStatusFromApi("processing")));
            Assert.Equal(new[] { 1, 2, 3 }, Ids(ProcessCache.GetAll()));
        }
    }
}

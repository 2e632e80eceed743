/*
 * Adds an elevated inbound firewall rule named VelsaBex and checks whether an inbound rule exists.
 * OpenPort runs netsh through the shell so Windows can prompt for administrator rights, then
 * treats a nonzero exit code as failure. IsInboundRuleExists reads rules through the Windows
 * Firewall COM policy instead of netsh, so it needs no elevation. The rule name is shared with the
 * uninstaller, which deletes rules by that name.
 */
using System;
using System.Diagnostics;
using VelsaBex.API;
using NetFwTypeLib;
using System.Windows.Forms;
using System.Security.Principal;

namespace FirewallUtils
{
    /// <summary>
    /// Adds and checks the inbound TCP rule named "VelsaBex"; the same name is what
    /// MyUninstaller.RemoveFirewallRule deletes.
    /// </summary>
    public class FirewallManager
    {
        /// <summary>
        /// Each FirewallManager has its own logger; only the launch failure and the rule lookup
        /// failure are logged.
        /// </summary>
        public AppLogger appLogger = new AppLogger();

        public void OpenPort(int portNumber)
        {
            // Rejects values outside the TCP port range before any process starts, so netsh never
            // receives an invalid localport.
            if (portNumber < 1 || portNumber > 65535)
            {
                throw new ArgumentException("Invalid port number. Port number should be between 1 and 65535.");    
            }
            
            using Process p = new Process();
            try
            {
                p.StartInfo.FileName = "netsh";
                p.StartInfo.Arguments = $"advfirewall firewall add rule name=\"VelsaBex\" dir=in action=allow protocol=TCP localport={portNumber}";
                p.StartInfo.Verb = "runas"; // Run the command as administrator
                // The runas verb only takes effect through the shell, so UseShellExecute must stay
                // true; if the user declines the elevation prompt, Start throws and the catch path
                // runs.
                p.StartInfo.UseShellExecute = true;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred while opening the port.");
                appLogger.LogError("Error occurred while opening the port.");
                // Rethrows with the original exception as inner, so callers see the failure after
                // the user has seen the message box.
                throw new Exception("Error occurred while opening the port.", ex);
            }

            // netsh reports a rejected rule through its exit code rather than an exception, for
            // example 1 when the arguments are refused.
            if (p.ExitCode != 0)
            {
                MessageBox.Show("Error occurred while opening the port.");
                throw new Exception("Error occurred while opening the port.");
            }
        }

        public bool IsInboundRuleExists(String ruleName)
        {
            try
            {
                // Creates the firewall policy object from its COM ProgID at run time.
                Type netFwPolicy2Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(netFwPolicy2Type);

                // Get all firewall rules
                foreach (INetFwRule rule in firewallPolicy.Rules)
                {
                    // Check if the rule name matches the specified rule name and the direction is inbound
                    if (rule.Name == ruleName && rule.Direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN)
                    {
                        // The match is an exact, case-sensitive string comparison, and outbound
                        // rules with the same name are ignored.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                appLogger.LogError("Error occurred while checking the inbound rule.");
                Console.WriteLine("Error occurred: " + e.Message);
            }

            // False covers both "no matching rule" and "the lookup threw", because the catch
            // swallows the exception.
            return false;
        }
    }
}

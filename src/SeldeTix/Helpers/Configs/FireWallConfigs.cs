/*
 * Adds an allow rule for a TCP port by running netsh with its output redirected and no window.
 * Direction and port are checked first. The rule name has its double quotes stripped and trailing
 * backslashes trimmed before it is quoted into the argument string. The exit code decides whether
 * success or the captured error text is written to the console.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace SeldeTix.Helpers.Configs
{
    public class FireWallConfigs
    {
        public static void AddFirewallRule(string ruleName, string direction, string port)
        {
            // Null passes this check, which leaves "dir=" or "localport=" empty in the command.
            if (!IsSafeArgument(direction) || !IsSafeArgument(port))
            {
                Console.WriteLine("Error adding firewall rule: invalid direction or port.");
                return;
            }
            // Stripping quotes keeps the name inside its own quoted argument, and a trailing
            // backslash could otherwise escape the closing quote.
            string safeRuleName = (ruleName ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');

            // Construct the netsh command with the desired rule parameters
            ProcessStartInfo startInfo = new ProcessStartInfo("netsh")
            {
                Arguments = $"advfirewall firewall add rule name=\"{safeRuleName}\" dir={direction} action=allow protocol=TCP localport={port}",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();

                // Both streams are read to the end before waiting, so the exit code is checked
                // only after the process has finished writing.
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();

                process.WaitForExit();
                if (process.ExitCode == 0)
                {
                    // The message shows the name as passed in, not the sanitized one.
                    Console.WriteLine($"Successfully added firewall rule: {ruleName}");
                }
                else
                {
                    Console.WriteLine($"Error adding firewall rule: {error}");
                }
            }
        }

        private static bool IsSafeArgument(string value)
        {
            // For example, "in" and "80,443" pass, while "80;x" fails on ';'. An empty string
            // passes because All is true for no characters.
            return value == null || value.All(c => char.IsLetterOrDigit(c) || c == ',' || c == '-');
        }
    }
}

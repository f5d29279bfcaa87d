/*
 * Checks and repairs write access to a directory and reports whether the current user holds the
 * Administrator role. CheckAccess reads the directory's access rules and looks for write
 * permission granted to the Everyone group. GrantAccess extracts an embedded helper executable to
 * the temp folder and runs it on the path.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;
using PelmeNex.Properties;
using System.Threading;

namespace PelmeNex.Helpers
{
    class Permissions
    {
        /// <summary>
        /// Blocks until the helper process exits, then deletes the extracted copy. The helper's
        /// exit code is not read.
        /// </summary>
        internal static void GrantAccess(string fullPath)
        {
            Console.WriteLine("Granting access to " + fullPath);
            string tempFile = Path.GetTempPath() + "permsfix.exe";

            File.WriteAllBytes(tempFile, Resources.permsfix);

            Process p = new Process { StartInfo = { FileName = tempFile, WindowStyle = ProcessWindowStyle.Hidden, Arguments = string.Format("\"{0}", fullPath) } };
            p.Start();
            p.WaitForExit();

            File.Delete(tempFile);
        }

        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        internal static bool CheckAccess(string fullPath)
        {
            DirectoryInfo info = new DirectoryInfo(fullPath);
            AuthorizationRuleCollection collection;
            try
            {
                // Both explicit and inherited rules are read. Where the platform cannot supply
                // access rules, the check reports access as present.
                collection = info.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
            }
            catch (PlatformNotSupportedException)
            {
                return true;
            }
            // The well-known World SID is translated to its account name so it can be compared by
            // name with each rule's identity, ignoring case.
            IdentityReference everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));
            foreach (AuthorizationRule rule in collection)
            {
                if (rule.IdentityReference.Value.Equals(everyone.Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Any rule for Everyone whose rights include the WriteData bit ends the search
                    // with true.
                    if ((int)(((FileSystemAccessRule)rule).FileSystemRights & FileSystemRights.WriteData) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

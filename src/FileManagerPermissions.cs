/*
 * Decides whether the current Windows user holds a given file-system right on a file or directory.
 * It reads the item's access control list and weighs only the rules that name the user, or a group
 * the user belongs to. Each public overload fetches the explicit and inherited rules as security
 * identifiers and hands them to one shared evaluator. The string overload treats its path as a
 * directory and turns any failure into false. The user's identity is captured once, at
 * construction.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UtilsCommon {
    public class FileManagerPermissions {
        WindowsIdentity _currentUser;
        WindowsPrincipal _currentPrincipal;
        
        public FileManagerPermissions() {
            // The identity is read only once, here, so a later change of the thread's identity is
            // not seen by this instance.
            this._currentUser = WindowsIdentity.GetCurrent();
            this._currentPrincipal = new WindowsPrincipal(_currentUser);
        }

        public bool HasAccess(DirectoryInfo directory, FileSystemRights right) {
            var acl = directory.GetAccessControl();
            var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, rules);
        }

        public bool HasAccess(FileInfo file, FileSystemRights right) {
            var acl = file.GetAccessControl();
            var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, rules);
        }

        public bool HasAccess(string directoryPath, FileSystemRights right) {
            try {
                return HasAccess(new DirectoryInfo(directoryPath), right);
            } catch (System.Exception) {
            }
            return false;
        }
        
        /// <summary>
        /// Evaluates the rules in one pass. An explicit deny of any requested bit returns false at
        /// once, wherever it sits in the list. An explicit allow wins over inherited denies, and an
        /// inherited deny beats an inherited allow. With no matching allow the result is false. An
        /// exception inside the loop ends it, and the flags set so far decide.
        /// </summary>
        bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl) {
            bool allow = false;
            bool inheritedAllow = false;
            bool inheritedDeny = false;

            try {
                for (int i = 0; i < acl.Count; i++) {
                    var currentRule = (FileSystemAccessRule)acl[i];

                    // If the current rule applies to the current user
                    if (_currentUser.User.Equals(currentRule.IdentityReference) || 
                                            _currentPrincipal.IsInRole((SecurityIdentifier)currentRule.IdentityReference)) {
                        if (currentRule.AccessControlType.Equals(AccessControlType.Deny)) {
                            // A deny rule counts if it covers any requested bit. For example,
                            // with right = Read | Write, a rule denying Write alone denies access.
                            if ((currentRule.FileSystemRights & right) != 0) {
                                if (currentRule.IsInherited) {
                                    inheritedDeny = true;
                                } else { // Non inherited "deny" takes overall precedence.
                                    return false;
                                }
                            }
                        } else if (currentRule.AccessControlType
                                                        .Equals(AccessControlType.Allow)) {
                            // A single allow rule must grant every requested bit by itself: with
                            // right = Read | Write, separate rules allowing Read and allowing
                            // Write never combine into access.
                            if ((currentRule.FileSystemRights & right) == right) {
                                if (currentRule.IsInherited) {
                                    inheritedAllow = true;
                                } else {
                                    allow = true;
                                }
                            }
                        }
                    }
                }
            } catch (System.Exception) {
            }

            if (allow) { // Non inherited allow
                return true;
            }
            if (inheritedAllow) { // Inherited allow
                if (inheritedDeny) { // Inherited deny takes precedence over inherited allow
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}

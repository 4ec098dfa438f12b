using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Services.Identity {

    /// <summary>
    /// Glob matching for <c>{service}:{action}:{resource}</c> permission strings. Lets a shared UI tell whether the
    /// signed-in user's permissions (from <see cref="SessionPermissions"/>) cover a given action, so it can hide nav
    /// items and disable write controls for read-only users — server-side authorization stays the source
    /// of truth and is unaffected by this matcher.
    /// </summary>
    public static class PermissionMatcher {

        public static bool IsGranted(IEnumerable<string> grantedPermissions, string requiredPermission) {
            foreach (string granted in grantedPermissions) {
                if (Matches(granted, requiredPermission)) {
                    return true;
                }
            }
            return false;
        }

        public static bool Matches(string grantedPermission, string requiredPermission) {
            // A null or empty permission on either side never grants.
            if (string.IsNullOrEmpty(grantedPermission) || string.IsNullOrEmpty(requiredPermission)) {
                return false;
            }

            // The split is at the first colon only. The service must match exactly, while the rest
            // ("action:resource") is matched as one glob. So "docs:*" grants "docs:write:page".
            string[] grantedParts = grantedPermission.Split(':', 2);
            string[] requiredParts = requiredPermission.Split(':', 2);

            // A permission without a colon matches only an identical string.
            if (grantedParts.Length != 2 || requiredParts.Length != 2) {
                return string.Equals(grantedPermission, requiredPermission, StringComparison.Ordinal);
            }

            if (!string.Equals(grantedParts[0], requiredParts[0], StringComparison.Ordinal)) {
                return false;
            }

            return MatchesGlob(grantedParts[1], requiredParts[1]);
        }

        private static bool MatchesGlob(string pattern, string value) {
            if (pattern == "*") {
                return true;
            }

            if (!pattern.Contains('*')) {
                return string.Equals(pattern, value, StringComparison.Ordinal);
            }

            // Literal pieces are escaped and each "*" becomes ".*", which can span colons. For
            // example, "read:*" gives "^read:.*$" and matches "read:a:b".
            string regexPattern = "^" + string.Join(".*", pattern.Split('*').Select(Regex.Escape)) + "$";
            return Regex.IsMatch(value, regexPattern);
        }
    }
}

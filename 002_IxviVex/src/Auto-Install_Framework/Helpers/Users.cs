/*
 * Looks up Act users and their contact records through the framework held by ActLibrary, and
 * checks their roles. Lookup by login name is tried first. Matching by display name is a fallback,
 * used when no login name is given or when the caller asks for it. The record lookup and the role
 * checks use the current user when none is passed.
 */
using Act.Framework;
using Act.Framework.Teams;
using Act.Framework.Users;
using System;
using System.Linq;

namespace IxviVex
{
    public class Users
    {
        ActLibrary ac;
        ActFramework actfwk;

        public Users(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        public Act.Framework.Contacts.Contact GetMyRecord(User user = null)
        {
            if (user == null)
            {
                return GetMyRecord(actfwk.CurrentUser);
            }
            return user.Contact;
        }

        public Act.Framework.Users.User getUser(Guid userId)
        {
            return actfwk.Users.GetUser(userId);
        }

        /// <summary>
        /// A blank login name switches to display-name matching. A non-blank login name that finds
        /// nobody returns null unless checkBothNames is set.
        /// </summary>
        public Act.Framework.Users.User getUser(string loginName, string displayName = null, bool checkBothNames = false)
        {
            if (string.IsNullOrWhiteSpace(loginName))
            {
                if (string.IsNullOrWhiteSpace(displayName)) { return null; }
                return getUserFromDisplayName(displayName);
            }
            var user = actfwk.Users.GetUser(loginName);
            if (user != null) { return user;  }
            if (user == null && checkBothNames)
            {
                return getUserFromDisplayName(displayName);
            }
            return null;
        }

        private Act.Framework.Users.User getUserFromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName)) { return null; }
            // The match ignores case, skips users without a display name and returns the first hit
            // in the collection's order.
            var user = actfwk.Users.Users.FirstOrDefault(x => x.DisplayName != null && x.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
            return user;
        }

        public bool isAdimistrator(User user = null)
        {
            user = user ?? actfwk.CurrentUser;
            return user.Role == actfwk.Roles.Role_Administrator;
        }

        public bool isAdimistratorOrManager(User user = null)
        {
            user = user ?? actfwk.CurrentUser;
            return user.Role == actfwk.Roles.Role_Administrator || user.Role == actfwk.Roles.Role_Manager;
        }
    }
}

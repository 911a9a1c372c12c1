/*
 * Resolves Act users and their contact records, and checks their roles. Users are found by id, by
 * login name, or by a case-insensitive display-name scan. Methods taking an optional user use the
 * framework's current user when given null.
 */
using Act.Framework.Contacts;
using Act.Framework.Reports;
using Act.Framework.Roles;
using Act.Framework.Teams;
using Act.Framework.Users;
using System;
using System.Linq;

namespace IxviVex
{
    public class Users
    {
        private ActLibrary ac;
        private Act.Framework.ActFramework actfwk;

        /// <summary>
        /// A null user is replaced by the current user through one recursive call.
        /// </summary>
        public Contact GetMyRecord(User user = null)
        {
            if (user == null)
                return GetMyRecord(actfwk.CurrentUser);
            else
                return user.Contact;
        }

        public Act.Framework.Users.User getUser(Guid userId)
        {
            return actfwk.Users.GetUser(userId);
        }

        /// <summary>
        /// The login name wins. The display name is tried when the login name is blank, or when the
        /// login finds no user and checkBothNames is true, so ("jdoe", "Jo Doe") with no such login
        /// returns null.
        /// </summary>
        public Act.Framework.Users.User getUser(string loginName, string displayName = null, bool checkBothNames = false)
        {
            Act.Framework.Users.User user = null;

            if (!string.IsNullOrWhiteSpace(loginName))
            {
                user = actfwk.Users.GetUser(loginName);

                if (user != null)
                    return user;

                if (user == null && checkBothNames)
                {
                    return getUserFromDisplayName(displayName);
                }
            }
            else if (!string.IsNullOrWhiteSpace(displayName))
                return getUserFromDisplayName(displayName);

            return null;
        }

        /// <summary>
        /// Returns the first user whose display name matches ignoring case, skipping users with
        /// none.
        /// </summary>
        private Act.Framework.Users.User getUserFromDisplayName(string displayName)
        {
            if (!string.IsNullOrWhiteSpace(displayName))
                return actfwk.Users.Users.FirstOrDefault(x => x.DisplayName != null && x.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));

            return null;
        }

        public bool isAdimistrator(User user = null)
        {
            user = user == null ? actfwk.CurrentUser : user;
            return user.Role == actfwk.Roles.Role_Administrator;
        }

        /// <summary>
        /// Compares the user's role with both the Administrator and Manager role objects.
        /// </summary>
        public bool isAdimistratorOrManager(User user = null)
        {
            user = user == null ? actfwk.CurrentUser : user;
            return user.Role == actfwk.Roles.Role_Administrator || user.Role == actfwk.Roles.Role_Manager;
        }
    }
}

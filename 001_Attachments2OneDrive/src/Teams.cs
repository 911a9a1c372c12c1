/*
 * Looks up teams in the Act framework held by an ActLibrary and checks whether a user belongs to a
 * team. The name-based check resolves the Team first, then asks that team directly.
 */
using Act.Framework.Contacts;
using Act.Framework.Teams;
using Act.Framework.Users;

namespace IxviVex
{
    public class Teams
    {
        private ActLibrary ac;
        private Act.Framework.ActFramework actfwk;

        public Teams(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        /// <summary>
        /// Scans every team and returns the first whose name matches exactly (case-sensitive), or
        /// null when none does.
        /// </summary>
        public Act.Framework.Teams.Team getTeam(string teamName)
        {
            //Find Team
            foreach (Act.Framework.Teams.Team t in actfwk.Teams.Teams)
                if (t.Name == teamName)
                    return t;

            return null;
        }

        public Act.Framework.Teams.Team[] GetMyTeams(User user = null)
        {
            if (user == null) user = ac.actfwk.CurrentUser;

            return actfwk.Teams.GetUsersTeams(user);
        }

        public bool isUserInTeam(Act.Framework.Users.User _User, string _TeamName)
        {
            //Find Team
            Act.Framework.Teams.Team t = getTeam(_TeamName);

            return isUserInTeam(_User, t);
        }

        public bool isUserInTeam(Act.Framework.Users.User user, Act.Framework.Teams.Team team)
        {
            // An unknown team name arrives here as null, so a missing team reads as not a member.
            if (team == null) return false;

            return team.ContainsUser(user);
        }
    }
}

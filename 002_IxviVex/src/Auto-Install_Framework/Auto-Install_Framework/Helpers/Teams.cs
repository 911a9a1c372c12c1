/*
 * Wraps the framework held by ActLibrary to find a team by its exact name, list a user's teams and
 * test team membership. The name-based membership check resolves the team through that lookup
 * first, so an unknown team name yields false rather than an error.
 */
using Act.Framework;
using Act.Framework.Users;
using Act.Framework.Rules;
using Act.Framework.Actions;
using Act.Framework.Contacts;
using Act.Framework.Teams;

namespace IxviVex
{
    public class Teams
    {
        ActLibrary ac;
        ActFramework actfwk;

        public Teams(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        public Team getTeam(string teamName)
        {
            foreach (Team team in actfwk.Teams.Teams)
            {
                // The comparison is case-sensitive and the first match wins; no match returns
                // null.
                if (team.Name == teamName)
                {
                    return team;
                }
            }
            return null;
        }

        public Team[] GetMyTeams(User user = null)
        {
            if (user == null)
            {
                user = ac.actfwk.CurrentUser;
            }
            return actfwk.Teams.GetUsersTeams(user);
        }

        public bool isUserInTeam(User _User, string _TeamName)
        {
            Team team = getTeam(_TeamName);
            return isUserInTeam(_User, team);
        }

        public bool isUserInTeam(User user, Team team)
        {
            if (team == null)
            {
                return false;
            }
            return team.ContainsUser(user);
        }
    }

}

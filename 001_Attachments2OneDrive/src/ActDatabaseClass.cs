using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.Forms;
using Act.Framework.Reports;
using Act.Framework.Users;
using Act.Framework.ActDatabase;
using Act.Database;
using Act.Framework.Collections;
using Act.Shared;

namespace IxviVex
{
	public class ActDatabase
	{

		/// <summary>
		/// Get the version information for this assembly.
		/// </summary>
		private Assembly version;
		public Assembly Version
		{
			get { return version; }
			private set { version = value; }
		}
		private ActFramework actfwk;

		public ActDatabase(ActFramework _ActFramework)
		{
			actfwk = _ActFramework;
			// Wraps the assembly that defines the runtime type of the framework object passed in,
			// not the assembly holding this class.
			Version = new Assembly(actfwk.GetType().Assembly);
		}

		/// <summary>
		/// Return if this is a remote database.  Delegate to framework.
		/// </summary>
		public bool isRemoteDatabase
		{
			get { return actfwk.ActDatabase.IsSubscriber; }
		}

		/// <summary>
		/// Return the minimum date to use, 1 January 1900.
		/// </summary>
		public static DateTime actMinDate
		{
			get { return new DateTime(1900, 1, 1); }
		}

		/// <summary>
		/// Return if this is a remote database.  Delegate to framework.
		/// </summary>
		public bool IsRemoteDB
		{
			get { return actfwk.ActDatabase.IsSubscriber; }
		}

		/// <summary>
		/// Check to see if the current database can be locked immediately.
		/// </summary>
		public bool CanLockImmediately
		{
			get { return actfwk.Database.CanILockImmediately(); }
		}

		/// <summary>
		/// Retrieve the number of logged in users to the current database.
		/// </summary>
		public int NumberOfLoggedInUsers
		{
			get { return actfwk.ActDatabase.GetActiveUsersCount(); }
		}

		/// <summary>
		/// Retrieve the names of all users logged in to the current database.
		/// </summary>
		public string LoggedInUserNames
		{
			get
			{
				StringBuilder users = new StringBuilder();

				SessionUser[] activeUsers = GetLoggedInUsers;
				if (activeUsers != null)
				{
					foreach (SessionUser user in activeUsers)
					{
						// Each name ends with a line break. No sessions gives an empty string, and
						// duplicate sessions repeat the name.
						users.AppendLine(user.UserName);
					}
				}

				return users.ToString();
			}
		}

		/// <summary>
		/// Retrieve the names of all other users of the system logged in to the current database.
		/// </summary>
		public string OtherLoggedInUserNames
		{
			get
			{
				StringBuilder users = new StringBuilder();

				SessionUser[] activeUsers = GetLoggedInUsers;
				if (activeUsers != null)
				{
					foreach (SessionUser user in activeUsers)
					{
						// Sessions are matched by user ID, so every session of the current user is
						// skipped, even when that user has several.
						if (user.UserId != actfwk.CurrentUser.ID)
						{
							users.AppendLine(user.UserName);
						}
					}
				}

				return users.ToString();
			}
		}

		/// <summary>
		/// Return all the sessions based on the database given.
		/// </summary>
		public SessionUser[] GetLoggedInUsers
		{
			// A null result passes the cast unchanged, which is why callers check for null. Any
			// other array type throws InvalidCastException.
			get { return (SessionUser[])actfwk.ActDatabase.GetSessionUsers(); }
		}

		/// <summary>
		/// Retrieve the db lock information
		/// </summary>
		public DatabaseLockInformation GetDBLockInfo
		{
			get { return actfwk.ActDatabase.RetrieveDatabaseLockInfo(); }
		}

		/// <summary>
		/// Retrieve the status of the DB Lock
		/// </summary>
		public DatabaseLockType GetDBLockStatus
		{
			// Each lock property fetches the lock information again, so checking isDBLocked and
			// then isDBLockPending can see two different states.
			get { return GetDBLockInfo.LockType; }
		}

		public bool isDBLocked
		{
			get { return GetDBLockStatus == DatabaseLockType.Locked; }
		}

		public bool isDBUnlocked
		{
			get { return GetDBLockStatus == DatabaseLockType.Unlocked; }
		}

		public bool isDBLockPending
		{
			get { return GetDBLockStatus == DatabaseLockType.Pending; }
		}

	}
}

/*
 * Reads and changes users and groups in Active Directory through System.DirectoryServices, mapping
 * entries and search results to ADUser, Group and ADEntry objects. Most lookups take the domain's
 * LDAP path and service credentials, encrypted, from Settings.Instance.GetADLookupInfo and decrypt
 * them with CryptographyHelper before Utils binds or searches. Lookups use either LDAP filters,
 * whose caller-supplied values pass through EscapeLdapFilterValue, or a direct "<SID=hex>" path
 * built by GetHexADSIDPath. New objects carry the SID "-1" from CreateUser or CreateGroup until
 * Persist writes them and reads back their real SID. The only state is three lazily built
 * attribute lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using BRIMEBEX.Security.BusinessEntities;
using BRIMEBEX.Security.Cryptography;

namespace BRIMEBEX.Security.ActiveDirectory
{
	public static class ActiveDirectoryManager
	{
		#region Fields
		/// <summary>
		/// Cached attribute lists, each filled on the first read of its property below and then
		/// reused by later searches.
		/// </summary>
		private static List<string> _allGroupProperties;
		private static List<String> _allUserProperties;
		private static List<String> _lightweightUserProperties;
		#endregion

		#region Properties
		/// <summary>
		/// Attributes loaded for group searches; PopulateGroup and PopulateEntry read group values
		/// from these.
		/// </summary>
		private static List<string> AllGroupProperties
		{
			get
			{
				if (_allGroupProperties == null)
				{
					_allGroupProperties = new List<string>();
					_allGroupProperties.Add("cn");
					_allGroupProperties.Add("objectSID");
					_allGroupProperties.Add("sAMAccountName");
					_allGroupProperties.Add("DisplayName");
					_allGroupProperties.Add("DistinguishedName");
					_allGroupProperties.Add("Description");
				}

				return _allGroupProperties;
			}
		}

		/// <summary>
		/// Full attribute set for user searches; it covers every attribute PopulateUser reads and
		/// Persist writes.
		/// </summary>
		private static List<String> AllUserProperties
		{
			get
			{
				if (_allUserProperties == null)
				{
					_allUserProperties = new List<String>();
					_allUserProperties.Add("sAMAccountName");
					_allUserProperties.Add("objectSID");
					_allUserProperties.Add("Title");
					_allUserProperties.Add("givenName");
					_allUserProperties.Add("initials");
					_allUserProperties.Add("sn");
					_allUserProperties.Add("UserPrincipalName");
					_allUserProperties.Add("PostalAddress");
					_allUserProperties.Add("StreetAddress");
					_allUserProperties.Add("HomePostalAddress");
					_allUserProperties.Add("HomePhone");
					_allUserProperties.Add("TelephoneNumber");
					_allUserProperties.Add("Mobile");
					_allUserProperties.Add("FacsimileTelephoneNumber");
					_allUserProperties.Add("mail");
					_allUserProperties.Add("Url");
					_allUserProperties.Add("DistinguishedName");
					_allUserProperties.Add("userAccountControl");
				}
				return _allUserProperties;
			}
		}

		/// <summary>
		/// Reduced user attribute set: enough for the name and SID fields and for PopulateEntry,
		/// while the other attributes PopulateUser asks for are not requested.
		/// </summary>
		private static List<String> LightWeightUserProperties
		{
			get
			{
				if (_lightweightUserProperties == null)
				{
					_lightweightUserProperties = new List<String>();
					_lightweightUserProperties.Add("sAMAccountName");
					_lightweightUserProperties.Add("objectSID");
					_lightweightUserProperties.Add("givenName");
					_lightweightUserProperties.Add("initials");
					_lightweightUserProperties.Add("sn");
				}

				return _lightweightUserProperties;
			}
		}
		#endregion

		#region Public methods
		/// <returns>ADUser</returns>
		public static ADUser CreateUser(string userName)
		{
			// SID "-1" marks a user not yet in the directory; Persist(ADUser) takes its create
			// branch on that value.
			return new ADUser("-1", userName);
		}

		public static ADUser GetUser(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			return GetUser(lookupFilterType, lookupfilter, domainName, false);
		}

		/// <summary>
		/// Finds the entry, maps it with PopulateUser and, if asked, fills GroupCollection through
		/// a second, direct-membership lookup in GetUserGroups. Any failure is rethrown as a plain
		/// Exception whose message carries the filter type, filter and domain, plus the entry's
		/// name, property count and path once the entry was found; the original exception is kept
		/// as the inner one.
		/// </summary>
		public static ADUser GetUser(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName, bool getGroupCollection)
		{
			DirectoryEntry entry = null;
			try
			{
				entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
				ADUser user = PopulateUser(entry, domainName);
				if (getGroupCollection)
				{
					user.GroupCollection = GetUserGroups(lookupFilterType, lookupfilter, domainName);
				}
				return user;
			}
			catch (Exception ex)
			{
				string msg;
				if (entry == null)
				{
					msg = string.Format("An error occurred processing filter type:{0}, filter:{1}, domain:{2}, entry is null", lookupFilterType.ToString(), lookupfilter, domainName);
				}
				else
				{
					msg = string.Format("An error occurred processing filter type:{0}, filter:{1}, domain:{2}, entry.Name:{3}, entry.Properties.Count:{4}, entry.Path:{5}",
										lookupFilterType.ToString(),
										lookupfilter, domainName,
										entry.Name, entry.Properties.Count, entry.Path);
				}

				throw new Exception(msg, ex);
			}
		}

		/// <returns>ADUserCollection</returns>
		public static ADUserCollection GetUsers(bool lightWeight, string name, string domainName)
		{
			// Escaping makes characters such as * or ( match literally, so only the trailing *
			// added below acts as a wildcard: name "ab" gives sAMAccountName=ab*, and an empty
			// name gives sAMAccountName=* which matches every account.
			string escapedName = EscapeLdapFilterValue(name);
			// objectSid=* keeps only directory objects that carry a SID.
			var ldapFilter = "(&(objectCategory=person)(objectSid=*)(sAMAccountName=" + escapedName + "*))";
			// The using block disposes the search results once the users are copied out; a null
			// result yields an empty collection.
			using (SearchResultCollection directoryObjects = Utils.GetDirectoryObjects(ldapFilter, (lightWeight
																										? LightWeightUserProperties
																										: AllUserProperties), domainName))
			{
				ADUserCollection userColl = new ADUserCollection();

				if (directoryObjects != null)
				{
					foreach (SearchResult dirObj in directoryObjects)
					{
						userColl.Add(PopulateUser(dirObj, domainName));
					}
				}
				return userColl;
			}
		}

		/// <returns>ADUserCollection</returns>
		public static ADUserCollection GetUsers(bool lightWeight, string domainName)
		{
			// An empty name makes the sAMAccountName filter match all accounts of the domain.
			return GetUsers(lightWeight, string.Empty, domainName);
		}

		/// <summary>
		/// Builds the LDAP search filter for a category and a name prefix
		/// </summary>
		private static string GetFilter(Category category, string name)
		{
			string filter = string.Empty;
			string escapedName = EscapeLdapFilterValue(name);
			// The Category enum name becomes the objectCategory value. For name "jo", User gives
			// (&(objectCategory=User)(|(CN=jo*)(sAMAccountName=jo*))) and Group gives
			// (&(objectCategory=Group)(name=jo*)).
			switch (category)
			{
				case Category.User:
					{
						string newName = escapedName.Insert(escapedName.Length, "*");
						filter = string.Format("(&(objectCategory={0})(|(CN={1})(sAMAccountName={1})))", category, newName, newName);
					}
					break;

				default:
					filter = string.Format("(&(objectCategory={0})(name={1}))", category, escapedName.Insert(escapedName.Length, "*"));
					break;
			}

			return filter;
		}

		/// <returns>List(ADUser)</returns>
		public static List<ADUser> GetUsersByFirstName(bool lightWeight, string firstName, string domainName)
		{
			// Loads every user of the domain and filters in memory, so the cost grows with the
			// size of the directory; the same holds for the two methods below.
			return GetUsers(lightWeight, domainName).FindByFirstName(firstName);
		}

		/// <returns>List(ADUser)</returns>
		public static List<ADUser> GetUsersByLastName(bool lightWeight, string lastName, string domainName)
		{
			return GetUsers(lightWeight, domainName).FindByLastName(lastName);
		}

		/// <returns>List(ADUser)</returns>
		public static List<ADUser> GetUserBySID(bool lightWeight, string sid, string domainName)
		{
			return GetUsers(lightWeight, domainName).FindBySID(sid);
		}

		/// <returns>bool</returns>
		public static bool UserExists(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			// True whenever GetUserEntry yields an entry; a SID lookup is a direct bind rather
			// than a search.
			return (GetUserEntry(lookupFilterType, lookupfilter, domainName) != null);
		}

		public static void DeleteUser(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			DirectoryEntry entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			// DeleteTree removes the account together with any child objects.
			entry.DeleteTree();
			entry.CommitChanges();
		}

		public static void EnableUserAccount(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			DirectoryEntry entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			// only the disable flag changes; the account's other flags stay
			entry.Properties["userAccountControl"].Value = Convert.ToInt32(entry.Properties["userAccountControl"].Value) & ~(int)ADAccountOptions.UF_ACCOUNTDISABLE;
			// Nothing reaches the directory until CommitChanges; Close then releases the entry.
			entry.CommitChanges();
			entry.Close();
		}

		public static void DisableUserAccount(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			DirectoryEntry entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			// OR sets the disable bit and leaves the account's other flags as they were.
			entry.Properties["userAccountControl"].Value = Convert.ToInt32(entry.Properties["userAccountControl"].Value) | (int)ADAccountOptions.UF_ACCOUNTDISABLE;
			entry.CommitChanges();
			entry.Close();
		}

		/// <summary>
		/// Checks a user's own credentials by binding to the domain's LDAP path with them; reading
		/// NativeObject forces the bind. Any exception, including a failed settings lookup or
		/// decryption, gives false, so callers cannot tell a bad password from a configuration
		/// problem.
		/// </summary>
		public static bool IsUserValid(string domainName, string userName, string password)
		{
			try
			{
				IADLookup lookupInfo = Settings.Instance.GetADLookupInfo(domainName);
				using (
					DirectoryEntry entry =
						Utils.GetDirectoryObject(CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath), userName,
												 password))
				{
					return (entry.NativeObject != null);
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <returns>LoginResult</returns>
		public static LoginResult Login(string userName, string password, string domainName)
		{
			// Credentials are checked first; the account's flags are then read through the
			// service-account lookup by user name. Bad credentials and a missing entry both yield
			// LOGIN_USER_DOESNT_EXIST, so only an inactive account gets a result of its own.
			if (IsUserValid(domainName, userName, password))
			{
				DirectoryEntry entry = GetUserEntry(UserLookupFilterType.UserName, userName, domainName);
				if (entry != null)
				{
					// The first userAccountControl value is cast through UserStatus and back to
					// int for Utils.IsAccountActive.
					UserStatus status = (UserStatus)entry.Properties["userAccountControl"][0];

					// active unless the disable flag is set, whatever other flags the account has
					if (Utils.IsAccountActive((int)status))
					{
						return LoginResult.LOGIN_OK;
					}
					else
					{
						return LoginResult.LOGIN_USER_ACCOUNT_INACTIVE;
					}
				}
				else
				{
					return LoginResult.LOGIN_USER_DOESNT_EXIST;
				}
			}
			else
			{
				return LoginResult.LOGIN_USER_DOESNT_EXIST;
			}
		}

		/// <returns>bool</returns>
		public static bool AddUserToGroup(UserLookupFilterType lookupFilterType, string lookupfilter, string groupName, string domainName)
		{
			// Returns false without change when the user, its DistinguishedName or the group is
			// not found; otherwise the ADSI Add method is invoked on the group with the user's
			// distinguished name.
			var userEntry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			if (userEntry != null)
			{
				string distinguishedName = Utils.GetProperty(userEntry, "DistinguishedName");
				if (!string.IsNullOrEmpty(distinguishedName))
				{
					var groupEntry = GetGroupEntry(groupName, domainName);
					if (groupEntry != null)
					{
						groupEntry.Invoke("Add", new object[] { distinguishedName });
						groupEntry.Close();
						return true;
					}
				}
			}

			return false;
		}

		/// <returns>bool</returns>
		public static bool RemoveUserFromGroup(UserLookupFilterType lookupFilterType, string lookupfilter, string groupName, string domainName)
		{
			// Same lookups and false cases as AddUserToGroup, invoking the ADSI Remove method
			// instead.
			DirectoryEntry userEntry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			if (userEntry != null)
			{
				string distinguishedName = Utils.GetProperty(userEntry, "DistinguishedName");
				if (!string.IsNullOrEmpty(distinguishedName))
				{
					DirectoryEntry groupEntry = GetGroupEntry(groupName, domainName);
					if (groupEntry != null)
					{
						groupEntry.Invoke("Remove", new object[] { distinguishedName });
						groupEntry.Close();
						return true;
					}
				}
			}

			return false;
		}

		/// <returns>GroupCollection</returns>
		public static GroupCollection GetUserGroups(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			// Direct memberships only; pass recursive true to follow groups that are members of
			// other groups.
			return GetUserGroups(lookupFilterType, lookupfilter, domainName, false);
		}

		/// <returns>GroupCollection</returns>
		public static GroupCollection GetUserGroups(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName, bool recursive)
		{
			// The user entry serves only for its SID; GetEntryGroups then binds again by that SID.
			var entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			var groupCollection = new GroupCollection();
			GetEntryGroups(Utils.GetSID(entry), domainName, groupCollection, recursive);
			return groupCollection;
		}

		/// <summary>
		/// Adds to groups each group named in the memberOf attribute of the object with this SID
		/// that binds, using the domain LDAP path plus "/" plus its distinguished name. With
		/// recursive set it repeats this for each group found, so indirect memberships land in the
		/// same collection. Any exception inside the loop is swallowed, keeping whatever groups
		/// were added before it.
		/// </summary>
		public static void GetEntryGroups(string sid, string domainName, GroupCollection groups, bool recursive)
		{
			IADLookup lookupInfo = Settings.Instance.GetADLookupInfo(domainName);
			// Binds straight to the object through a "<SID=hex>" path with the decrypted service
			// credentials.
			DirectoryEntry groupEntry = Utils.GetDirectoryObject(
				CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath) + GetHexADSIDPath(sid),
				CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName),
				CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));

			if (groupEntry != null)
			{
				try
				{
					for (int i = 0; i < groupEntry.Properties["memberOf"].Count; i++)
					{
						DirectoryEntry grpEntry = Utils.GetDirectoryObject(
							CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath) + "/" + groupEntry.Properties["memberOf"][i], CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName),
							CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));
						if (grpEntry != null)
						{
							groups.Add(PopulateGroup(grpEntry));
							if (recursive)
							{
								// Recursion walks up through the groups this group itself belongs
								// to.
								GetEntryGroups(Utils.GetSID(grpEntry), domainName, groups, recursive);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <returns>ADUserCollection</returns>
		public static ADUserCollection GetGroupUsers(string groupName, string domainName)
		{
			// Null when the group is not found, otherwise a collection of the group's direct
			// members whose schema class is "user"; nested groups and other object types are
			// skipped.
			ADUserCollection userCollection = null;
			using (DirectoryEntry groupEntry = GetGroupEntry(groupName, domainName))
			{
				if (groupEntry != null)
				{
					userCollection = new ADUserCollection();
					// ADSI's Members method returns an enumerable of member objects; it and each
					// DirectoryEntry wrapping a member are disposed after use.
					object members = groupEntry.Invoke("Members", null);
					using (members as IDisposable)
					{
						foreach (object member in (IEnumerable)members)
						{
							using (DirectoryEntry objectEntry = new DirectoryEntry(member))
							{
								string objectClass = objectEntry.SchemaClassName;
								if (objectClass == "user")
								{
									userCollection.Add(PopulateUser(objectEntry, domainName));
								}
							}
						}
					}
				}
			}
			return userCollection;
		}

		/// <summary>
		/// Gets group users and sub-group users when recursive flag is set to true.
		/// </summary>
		public static void GetGroupUsers(string groupSID, string domainName, ADUserCollection users, bool recurse)
		{
			// Appends to the caller's users collection rather than returning a new one; a group
			// not found by SID adds nothing. With recurse set, member groups are walked by their
			// SID so users of nested groups are added too.
			using (DirectoryEntry groupEntry = GetGroupEntryBySID(groupSID, domainName))
			{
				if (groupEntry != null)
				{
					var members = groupEntry.Invoke("Members", null) as IEnumerable;
					using (members as IDisposable)
					{
						foreach (object member in members)
						{
							using (var memberEntry = new DirectoryEntry(member))
							{
								if (memberEntry.SchemaClassName == "user")
								{
									users.Add(PopulateUser(memberEntry, domainName));
								}
								else if (memberEntry.SchemaClassName == "group")
								{
									if (recurse)
									{
										GetGroupUsers(Utils.GetSID(memberEntry), domainName, users, recurse);//read the sub-group users
									}
								}
							}
						}
					}
				}
			}
		}

		/// <returns>bool</returns>
		public static bool GetGroupMembers(string groupName, ADUserCollection users, GroupCollection groups, string domainName)
		{
			// Splits the group's direct members by schema class into users and groups, ignoring
			// other classes and not descending into member groups. False only when the group is
			// not found.
			DirectoryEntry grpEntry = GetGroupEntry(groupName, domainName);
			if (grpEntry != null)
			{
				object members = grpEntry.Invoke("Members", null);

				foreach (object member in (IEnumerable)members)
				{
					DirectoryEntry entry = new DirectoryEntry(member);
					string objectClass = entry.SchemaClassName;
					if (objectClass == "user")
					{
						users.Add(PopulateUser(entry, domainName));
					}
					else if (objectClass == "group")
					{
						groups.Add(PopulateGroup(entry));
					}
				}

				return true;
			}

			return false;
		}

		/// <returns>bool</returns>
		public static bool SetPassword(UserLookupFilterType lookupFilterType, string lookupfilter, string password, string domainName)
		{
			// Invokes the ADSI SetPassword method on the user entry; false only when no entry is
			// found.
			DirectoryEntry entry = GetUserEntry(lookupFilterType, lookupfilter, domainName);
			if (entry != null)
			{
				entry.Invoke("SetPassword", new object[] { password });
				return true;
			}

			return false;
		}

		public static bool SetPassword(string domainName, string password)
		{
			// Sets the password on whatever object Utils.GetDirectoryObject binds for this
			// argument.
			DirectoryEntry entry = Utils.GetDirectoryObject(domainName);
			if (entry != null)
			{
				entry.Invoke("SetPassword", new object[] { password });
				return true;
			}

			return false;
		}

		public static bool Persist(ADUser user, string domainName)
		{
			DirectoryEntry entry;
			// SID "-1" (from CreateUser) selects creation under the object
			// Utils.GetDirectoryObject returns, with the common name and sAMAccountName both taken
			// from UserName; any other SID updates the account found by UserName, and false is
			// returned if none exists.
			if (user.SID == "-1")
			{
				// Creating a new user in Active Directory
				var entryParent = Utils.GetDirectoryObject();
				entry = entryParent.Children.Add(string.Format("cn={0}", user.UserName), "user");
				Utils.SetProperty(entry, "sAMAccountName", user.UserName);
			}
			else
			{
				// Updating existing user account in Active Directory
				entry = GetUserEntry(UserLookupFilterType.UserName, user.UserName, domainName);
				if (entry == null)
				{
					return false;
				}
			}

			Utils.SetProperty(entry, "givenName", user.FirstName);
			Utils.SetProperty(entry, "initials", user.MiddleInitials);
			Utils.SetProperty(entry, "sn", user.LastName);
			Utils.SetProperty(entry, "UserPrincipalName", user.PrincipalName);
			Utils.SetProperty(entry, "PostalAddress", user.PostalAddress);
			Utils.SetProperty(entry, "StreetAddress", user.MailingAddress);
			Utils.SetProperty(entry, "HomePostalAddress", user.ResidentialAddress);
			Utils.SetProperty(entry, "Title", user.Title);
			Utils.SetProperty(entry, "HomePhone", user.HomePhone);
			Utils.SetProperty(entry, "TelephoneNumber", user.OfficePhone);
			Utils.SetProperty(entry, "Mobile", user.Mobile);
			Utils.SetProperty(entry, "FacsimileTelephoneNumber", user.Fax);
			Utils.SetProperty(entry, "mail", user.Email);
			Utils.SetProperty(entry, "Url", user.Url);
			// The flag value is overwritten as a whole with UserStatus.Enable or
			// UserStatus.Disable rather than having one bit changed.
			entry.Properties["userAccountControl"].Value = user.IsAccountActive ? UserStatus.Enable : UserStatus.Disable;

			// The commit has to come first: the new account must exist before its password can be
			// set and its SID read back.
			entry.CommitChanges();

			if (user.SID == "-1")
			{
				// Sets a default password for the new user.
				SetPassword(UserLookupFilterType.UserName, user.UserName, Settings.Instance.NewUserPassword, domainName);
				// Reading the stored SID back replaces "-1", so a later Persist of the same object
				// updates instead of creating again.
				user.SID = GetUser(UserLookupFilterType.UserName, user.UserName, domainName).SID;
			}

			return true;
		}

		/// <returns>Group</returns>
		public static Group CreateGroup(string groupName)
		{
			// SID "-1" marks a group not yet in the directory, as in CreateUser.
			return new Group("-1", groupName);
		}

		/// <returns>Group</returns>
		public static Group GetGroup(string groupName, string domainName)
		{
			// A missing group gives a null entry, which PopulateGroup turns into null; GroupExists
			// relies on that.
			DirectoryEntry entry = GetGroupEntry(groupName, domainName);

			return PopulateGroup(entry);
		}

		/// <returns>GroupCollection</returns>
		public static GroupCollection GetGroups(string domainName)
		{
			return GetGroups(string.Empty, domainName);
		}

		/// <returns>GroupCollection</returns>
		public static GroupCollection GetGroups(string name, string domainName)
		{
			// Returns null when the search itself yields null, but an empty collection for an
			// empty non-null result; an empty name becomes name=* and lists all groups.
			SearchResultCollection directoryObjects = Utils.GetDirectoryObjects(GetFilter(Category.Group, name), AllGroupProperties, domainName);
			if (directoryObjects == null)
			{
				return null;
			}

			GroupCollection groups = new GroupCollection();
			foreach (SearchResult dirObj in directoryObjects)
			{
				groups.Add(PopulateGroup(dirObj));
			}

			return groups;
		}

		/// <returns>bool</returns>
		public static bool GroupExists(string groupName, string domainName)
		{
			return (GetGroup(groupName, domainName) != null);
		}

		/// <returns>bool</returns>
		public static bool DeleteGroup(string groupName, string domainName)
		{
			DirectoryEntry entry = GetGroupEntry(groupName, domainName);
			if (entry != null)
			{
				entry.DeleteTree();
				entry.CommitChanges();
				return true;
			}
			return false;
		}

		/// <returns>bool</returns>
		public static bool Persist(Group group, string domainName)
		{
			Settings.Instance.GetADLookupInfo(domainName);
			DirectoryEntry entry;
			// Creation adds a child "CN=<Name>" of class Group under the object
			// Utils.GetDirectoryObject(domainName) binds, setting CN and sAMAccountName to the
			// name; otherwise the existing group is found by its cn, and false is returned if none
			// exists.
			if (group.SID == "-1")
			{
				// Creating a new group in Active Directory
				var dirEntry = Utils.GetDirectoryObject(domainName);
				entry = dirEntry.Children.Add(string.Format("CN={0}", group.Name), "Group");
				Utils.SetProperty(entry, "CN", group.Name);
				Utils.SetProperty(entry, "sAMAccountName", group.Name);
			}
			else
			{
				// Updating existing group
				entry = GetGroupEntry(group.Name, domainName);
				if (entry == null)
				{
					return false;
				}
			}

			Utils.SetProperty(entry, "DisplayName", group.DisplayName);
			Utils.SetProperty(entry, "Description", group.Description);
			// Both new and existing groups are set to the global group type on every save.
			entry.Properties["groupType"].Value = (int)GroupScope.ADS_GROUP_TYPE_GLOBAL_GROUP;
			entry.CommitChanges();

			if (group.SID == "-1")
			{
				// As for users, the real SID replaces "-1" after the commit.
				group.SID = GetGroup(group.Name, domainName).SID;
			}

			return true;
		}

		/// <returns>ADEntryCollection</returns>
		public static ADEntryCollection GetUsersAndGroups(string name, string domainName)
		{
			// Runs two prefix searches on the same name, users first and then groups, and returns
			// both in one collection in that order. The light user attribute list is enough
			// because PopulateEntry reads only sAMAccountName, givenName, sn and the SID for
			// users.
			SearchResultCollection directoryObjects = Utils.GetDirectoryObjects(GetFilter(Category.User, name), LightWeightUserProperties, domainName);
			ADEntryCollection entries = new ADEntryCollection();
			if (directoryObjects != null)
			{
				foreach (SearchResult dirObj in directoryObjects)
				{
					entries.Add(PopulateEntry(dirObj, Category.User));
				}
			}

			directoryObjects = Utils.GetDirectoryObjects(GetFilter(Category.Group, name), AllGroupProperties, domainName);
			if (directoryObjects != null)
			{
				foreach (SearchResult dirObj in directoryObjects)
				{
					entries.Add(PopulateEntry(dirObj, Category.Group));
				}
			}

			return entries;
		}

		/// <returns>ADEntry</returns>
		public static ADEntry GetEntryBySID(string sid, string domainName)
		{
			// A failed settings lookup is swallowed and makes the method return null, as does a
			// bind that yields no entry.
			IADLookup lookupInfo = null;
			try
			{
				lookupInfo = Settings.Instance.GetADLookupInfo(domainName);
			}
			catch (Exception)
			{ }

			if (lookupInfo != null)
			{
				DirectoryEntry entry = Utils.GetDirectoryObject(CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath) + GetHexADSIDPath(sid), CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName), CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));
				ADEntry adEntry = new ADEntry();
				if (entry == null)
				{
					return null;
				}

				adEntry.SID = sid;

				// objectCategory holds a full path whose first component names the category;
				// GetCategoryFromFullPath extracts it.
				adEntry.ObjectCategory = GetCategoryFromFullPath(entry.Properties["objectCategory"].Value.ToString());
				adEntry.Name = entry.Properties["name"].Value.ToString();

				// sAMAccountName is preferred as the description, with DisplayName as the
				// fallback.
				if (entry.Properties["sAMAccountName"].Value != null)
				{
					adEntry.Description = entry.Properties["sAMAccountName"].Value.ToString();
				}
				else
				{
					adEntry.Description = entry.Properties["DisplayName"].Value.ToString();
				}

				return adEntry;
			}

			return null;
		}

		/// <summary>
		/// Keeps the text before the first comma, lower-cases it and strips "cn=":
		/// "CN=Person,CN=Schema,..." becomes "person" and maps to User. The path must contain a
		/// comma, and categories not listed stay User.
		/// </summary>
		private static Category GetCategoryFromFullPath(string fullCategoryPath)
		{
			Category category = Category.User;
			string categoryName = fullCategoryPath.Remove(fullCategoryPath.IndexOf(","));
			categoryName = categoryName.ToLower().Replace("cn=", "");
			switch (categoryName)
			{
				case "user":
				case "person":
					category = Category.User;
					break;

				case "group":
					category = Category.Group;
					break;

				case "printer":
					category = Category.Printer;
					break;

				case "computer":
					category = Category.Computer;
					break;
			}

			return category;
		}

		#region Utility methods

		/// <summary>
		/// Attempts to get a directory object based on supplied credentials.
		/// 
		/// The credentials are validated against the directory, and if the ADSI object binds
		/// successfully, then the credentials are valid.
		/// </summary>
		/// <param name="activeDirectoryPath"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		public static bool IsValidCredentials(string activeDirectoryPath, string userName, string password)
		{
			// Unlike IsUserValid, only a COMException from the bind gives false; other exceptions
			// propagate.
			using (DirectoryEntry entry = Utils.GetDirectoryObject(activeDirectoryPath, userName, password))
			{
				try
				{
					return (entry.NativeObject != null);
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					return false;
				}
			}
		}

		#endregion


		/// <returns>ADEntry</returns>
		private static ADEntry PopulateEntry(SearchResult result, Category category)
		{
			// Null result maps to null. Users are named by sAMAccountName and described as given
			// name, a space and surname; groups use CN and Description. Any other category leaves
			// the ADEntry's fields unset.
			if (result == null)
			{
				return null;
			}

			ADEntry entry = new ADEntry();
			switch (category)
			{
				case Category.User:
					entry.SID = Utils.GetSID(result);
					entry.Name = Utils.GetProperty(result, "sAMAccountName");
					entry.Description = Utils.GetProperty(result, "givenName") + " "
										+ Utils.GetProperty(result, "sn");
					break;

				case Category.Group:
					entry.SID = Utils.GetSID(result);
					entry.Name = Utils.GetProperty(result, "CN");
					entry.Description = Utils.GetProperty(result, "Description");
					break;
			}

			return entry;
		}

		/// <returns>ADUser</returns>
		private static ADUser PopulateUser(SearchResult result, string domainName)
		{
			if (result == null)
			{
				return null;
			}

			string userName = Utils.GetProperty(result, "sAMAccountName");
			string sid = Utils.GetSID(result);
			ADUser user = new ADUser(sid, userName);
			user.FirstName = Utils.GetProperty(result, "givenName");
			user.MiddleInitials = Utils.GetProperty(result, "initials");
			user.LastName = Utils.GetProperty(result, "sn");
			user.PrincipalName = Utils.GetProperty(result, "UserPrincipalName");
			user.PostalAddress = Utils.GetProperty(result, "PostalAddress");
			user.MailingAddress = Utils.GetProperty(result, "StreetAddress");
			user.ResidentialAddress = Utils.GetProperty(result, "HomePostalAddress");
			user.Title = Utils.GetProperty(result, "Title");
			user.HomePhone = Utils.GetProperty(result, "HomePhone");
			user.OfficePhone = Utils.GetProperty(result, "TelephoneNumber");
			user.Mobile = Utils.GetProperty(result, "Mobile");
			user.Fax = Utils.GetProperty(result, "FacsimileTelephoneNumber");
			user.Email = Utils.GetProperty(result, "mail");
			user.Url = Utils.GetProperty(result, "Url");
			user.DistinguishedName = Utils.GetProperty(result, "DistinguishedName");

			string accountStatus = Utils.GetProperty(result, "userAccountControl");
			// An empty userAccountControl counts as 0 flags before IsAccountActive decides.
			user.IsAccountActive = Utils.IsAccountActive(accountStatus == string.Empty ? 0 : System.Convert.ToInt32(accountStatus));

			// The domain code comes from substrings of the distinguished name, tested in this
			// order so the first match wins and anything unmatched falls to "SECURITIES"; here all
			// checks are case-sensitive, while the DirectoryEntry overload lower-cases the name
			// for its second and third checks.
			if (user.DistinguishedName.Contains("DC=za"))
			{
				user.Domain = "ZA";
			}
			else if (user.DistinguishedName.Contains("PVB"))
			{
				user.Domain = "PVB";
			}
			else if (user.DistinguishedName.Contains("POIS"))
			{
				user.Domain = "POIS";
			}
			else
			{
				user.Domain = "SECURITIES";
			}

			return user;
		}

		/// <returns>ADUser</returns>
		private static ADUser PopulateUser(DirectoryEntry entry, string domainName)
		{
			if (entry == null)
			{
				return null;
			}

			string userName = Utils.GetProperty(entry, "sAMAccountName");
			string sid = Utils.GetSID(entry);
			ADUser user = new ADUser(sid, userName);
			user.FirstName = Utils.GetProperty(entry, "givenName");
			user.MiddleInitials = Utils.GetProperty(entry, "initials");
			user.LastName = Utils.GetProperty(entry, "sn");
			user.PrincipalName = Utils.GetProperty(entry, "UserPrincipalName");
			user.PostalAddress = Utils.GetProperty(entry, "PostalAddress");
			user.MailingAddress = Utils.GetProperty(entry, "StreetAddress");
			user.ResidentialAddress = Utils.GetProperty(entry, "HomePostalAddress");
			user.Title = Utils.GetProperty(entry, "Title");
			user.HomePhone = Utils.GetProperty(entry, "HomePhone");
			user.OfficePhone = Utils.GetProperty(entry, "TelephoneNumber");
			user.Mobile = Utils.GetProperty(entry, "Mobile");
			user.Fax = Utils.GetProperty(entry, "FacsimileTelephoneNumber");
			user.Email = Utils.GetProperty(entry, "mail");
			user.Url = Utils.GetProperty(entry, "Url");
			user.DistinguishedName = Utils.GetProperty(entry, "DistinguishedName");

			string accountStatus = Utils.GetProperty(entry, "userAccountControl");
			user.IsAccountActive = Utils.IsAccountActive(accountStatus == string.Empty ? 0 : System.Convert.ToInt32(accountStatus));

			if (user.DistinguishedName.Contains("DC=za"))
			{
				user.Domain = "ZA";
			}
			else if (user.DistinguishedName.ToLower().Contains("pvb"))
			{
				user.Domain = "PVB";
			}
			else if (user.DistinguishedName.ToLower().Contains("pois"))
			{
				user.Domain = "POIS";
			}
			else
			{
				user.Domain = "SECURITIES";
			}

			return user;
		}

		/// <summary>
		/// Maps cn, SID, DisplayName, DistinguishedName and Description onto a Group; null input
		/// gives null.
		/// </summary>
		private static Group PopulateGroup(SearchResult result)
		{
			if (result == null)
			{
				return null;
			}

			string groupName = Utils.GetProperty(result, "cn");
			string sid = Utils.GetSID(result);
			Group group = new Group(sid, groupName);
			group.DisplayName = Utils.GetProperty(result, "DisplayName");
			group.DistinguishedName = Utils.GetProperty(result, "DistinguishedName");
			group.Description = Utils.GetProperty(result, "Description");

			return group;
		}

		/// <summary>
		/// Same mapping as above for a bound entry.
		/// </summary>
		private static Group PopulateGroup(DirectoryEntry entry)
		{
			if (entry == null)
			{
				return null;
			}

			string groupName = Utils.GetProperty(entry, "cn");
			string sid = Utils.GetSID(entry);
			Group group = new Group(sid, groupName);
			group.DisplayName = Utils.GetProperty(entry, "DisplayName");
			group.DistinguishedName = Utils.GetProperty(entry, "DistinguishedName");
			group.Description = Utils.GetProperty(entry, "Description");

			return group;
		}

		/// <summary>
		/// SID lookups bind directly to the "&lt;SID=hex&gt;" path; the other filter types run an
		/// escaped LDAP search with the decrypted service credentials from the domain's settings.
		/// </summary>
		private static DirectoryEntry GetUserEntry(UserLookupFilterType lookupFilterType, string lookupfilter, string domainName)
		{
			var lookupInfo = Settings.Instance.GetADLookupInfo(domainName);

			if (lookupFilterType == UserLookupFilterType.SID)
			{
				var path = CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath) + GetHexADSIDPath(lookupfilter);
				return Utils.GetDirectoryObject(path, CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName), CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));
			}

			var filter = GetUserFilterTypeFilter(lookupFilterType, lookupfilter);

			return Utils.GetDirectoryObjectByFilter(filter, CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath), CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName), CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));
		}

		private static DirectoryEntry GetGroupEntry(string groupName, string domainName)
		{
			IADLookup lookupInfo = Settings.Instance.GetADLookupInfo(domainName);
			string filterStr = string.Format(@"(&(objectClass=group)(cn={0}))", EscapeLdapFilterValue(groupName));
			return Utils.GetDirectoryObjectByFilter(filterStr, CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath), CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName), CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword));
		}

		private static DirectoryEntry GetGroupEntryBySID(string groupSID, string domainName)
		{
			IADLookup lookupInfo = Settings.Instance.GetADLookupInfo(domainName);
			string filterStr = string.Format(@"(&(objectClass=group)(objectSid={0}))", EscapeLdapFilterValue(groupSID));
			var ldapPath = CryptographyHelper.Decrypt(lookupInfo.EncryptedLDAPPath);
			var userName = CryptographyHelper.Decrypt(lookupInfo.EncryptedUserName);
			var password = CryptographyHelper.Decrypt(lookupInfo.EncryptedPassword);
			return Utils.GetDirectoryObjectByFilter(filterStr, ldapPath, userName, password);
		}

		/// <summary>
		/// Builds an exact-match filter on sAMAccountName, UserPrincipalName or DistinguishedName;
		/// GetUserEntry handles SID lookups before reaching here.
		/// </summary>
		private static string GetUserFilterTypeFilter(UserLookupFilterType lookupFilterType, string lookupfilter)
		{
			switch (lookupFilterType)
			{
				case UserLookupFilterType.UserName:
					return string.Format("(&(objectClass=user)(sAMAccountName={0}))",
										 EscapeLdapFilterValue(lookupfilter));
				case UserLookupFilterType.PrincipalName:
					return string.Format("(&(objectClass=user)(UserPrincipalName={0}))",
										 EscapeLdapFilterValue(lookupfilter));
				case UserLookupFilterType.DistinguishedName:
					return string.Format("(&(objectClass=user)(DistinguishedName={0}))",
										 EscapeLdapFilterValue(lookupfilter));
			}

			return "This won't work, coz SID filters are not supported!!!";
		}

		/// <summary>
		/// Replaces the filter metacharacters \, *, (, ) and NUL with their backslash hex escapes
		/// so a value matches literally, e.g. "a*(b" becomes "a\2a\28b". Null and empty strings are
		/// returned unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			var escaped = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\':
						escaped.Append(@"\5c");
						break;
					case '*':
						escaped.Append(@"\2a");
						break;
					case '(':
						escaped.Append(@"\28");
						break;
					case ')':
						escaped.Append(@"\29");
						break;
					case '\0':
						escaped.Append(@"\00");
						break;
					default:
						escaped.Append(c);
						break;
				}
			}

			return escaped.ToString();
		}

		/// <summary>
		/// Converts a string SID to its binary form and writes each byte as two upper-case hex
		/// digits, giving a "/&lt;SID=...&gt;" suffix that callers append to the LDAP path to bind
		/// by SID; bytes 0x01 and 0x05 would start the hex as "0105". An unparsable SID makes the
		/// SecurityIdentifier constructor throw.
		/// </summary>
		private static string GetHexADSIDPath(string sid)
		{
			SecurityIdentifier securityId = new SecurityIdentifier(sid);
			byte[] byteSid = new byte[securityId.BinaryLength];
			securityId.GetBinaryForm(byteSid, 0);
			string hexSid = "";
			foreach (byte b in byteSid)
			{
				hexSid += b.ToString("X2");
			}

			return String.Format(@"/<SID={0}>", hexSid);
		}
		#endregion
	}
}

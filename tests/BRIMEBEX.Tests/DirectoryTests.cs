/*
 * Checks the directory-management, domain-lookup and network-domain calls against a directory
 * whose content is loaded from directory.xml. A static constructor resets the store and ensures
 * the domains row once, before any test runs. Every test then shares that store through the TEST
 * domain key. Tests that change a seeded account, such as a password or the enabled flag, set it
 * back before they end, so the other tests still see the seeded values whatever order they run in.
 * Results with no fixed order are sorted before they are compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Net.NetworkManagement;
using BRIMEBEX.Security.ActiveDirectory;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>Runs against the directory stand-in, started from directory.xml, and the domains row.</summary>
    public class DirectoryTests
    {
        /// <summary>
        /// The domain key passed to every call; a user's own Domain property reads SECURITIES, not
        /// this key.
        /// </summary>
        private const string Domain = "TEST";
        /// <summary>
        /// The users container; a user's distinguished name is "CN=" plus its name plus this, as at
        /// 44 and 91.
        /// </summary>
        private const string Users = "CN=Users,DC=test,DC=local";
        /// <summary>
        /// Seeded SIDs share the prefix S-1-5-21-1000-2000-3000-, which new users and groups are
        /// also expected to get at 94 and 154.
        /// </summary>
        private const string JohnSid = "S-1-5-21-1000-2000-3000-1101";
        private const string StaffSid = "S-1-5-21-1000-2000-3000-1201";

        /// <summary>
        /// The copy overwrites any store left by an earlier run, so each run starts from the seed
        /// file, and it happens before EnsureDomains so the domains row is set against the fresh
        /// store.
        /// </summary>
        static DirectoryTests()
        {
            File.Copy("directory.xml", "directory-store.xml", true);
            Deployment.EnsureDomains();
        }

        /// <summary>
        /// Sorts the user names so asserts do not depend on the order the directory returns them
        /// in.
        /// </summary>
        private static string[] Names(System.Collections.Generic.IEnumerable<ADUser> users)
        {
            return users.Select(u => u.UserName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void UsersAreFoundByEachFilter()
        {
            // With the trailing true the user comes back with its groups filled; the assert at 41
            // expects only its direct group, Staff.
            ADUser john = ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "jsmith", Domain, true);
            Assert.Equal(JohnSid, john.SID);
            Assert.Equal("John Q. Smith", john.DisplayName);
            Assert.Equal("jsmith@test.local", john.PrincipalName);
            Assert.True(john.IsAccountActive);
            // The user's domain is SECURITIES even though it was looked up under the TEST key.
            Assert.Equal("SECURITIES", john.Domain);
            Assert.Equal(new[] { "Staff" }, john.GroupCollection.Select(g => g.Name).ToArray());

            Assert.Equal("jsmith", ActiveDirectoryManager.GetUser(UserLookupFilterType.SID, JohnSid, Domain).UserName);
            Assert.Equal("jsmith", ActiveDirectoryManager.GetUser(UserLookupFilterType.DistinguishedName, "CN=John Smith," + Users, Domain).UserName);
            Assert.Equal("jsmith", ActiveDirectoryManager.GetUser(UserLookupFilterType.PrincipalName, "jsmith@test.local", Domain).UserName);
            // bjones is seeded as an inactive account, which 113 and 132 rely on as well.
            Assert.False(ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "bjones", Domain).IsAccountActive);

            // An unknown user name yields null, but an unknown SID throws, and the directory's own
            // message passes through unchanged.
            Assert.Null(ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "nobody", Domain));
            Exception e = Assert.ThrowsAny<Exception>(() => ActiveDirectoryManager.GetUser(UserLookupFilterType.SID, "S-1-5-21-1000-2000-3000-9999", Domain));
            Assert.Equal("There is no such object on the server.", e.Message);
            Assert.True(ActiveDirectoryManager.UserExists(UserLookupFilterType.UserName, "jsmith", Domain));
            Assert.False(ActiveDirectoryManager.UserExists(UserLookupFilterType.UserName, "nobody", Domain));
        }

        [Fact]
        public void UsersAreListedAndFound()
        {
            // Calls with false return users whose Email is filled, as the assert at 61 relies on.
            ADUserCollection all = ActiveDirectoryManager.GetUsers(false, Domain);
            Assert.Contains("jsmith", Names(all));
            Assert.Contains("bjones", Names(all));
            Assert.Equal("jsmith@test.local", all.FindBySID(JohnSid).Single().Email);
            // "bo" is a first-name prefix that matches only bjones.
            Assert.Equal("bjones", all.FindByFirstName("bo").Single().UserName);
            // The domain match ignores case, so lowercase "securities" finds every seeded user.
            Assert.Equal(all.Count, all.FindByDomain("securities").Count);

            // An empty first-name filter matches everyone, and users fetched with true come back
            // with an empty Email.
            Assert.Equal("", ActiveDirectoryManager.GetUsersByFirstName(true, "", Domain).First(u => u.UserName == "jsmith").Email);
            Assert.Equal(new[] { "bjones" }, Names(ActiveDirectoryManager.GetUsersByFirstName(true, "bo", Domain)));
            Assert.Equal(new[] { "jsmith" }, Names(ActiveDirectoryManager.GetUsers(true, "js", Domain)));
            // An empty filter in GetUsers likewise returns the whole list, so the counts match.
            Assert.Equal(all.Count, ActiveDirectoryManager.GetUsers(true, "", Domain).Count);
            Assert.Equal(new[] { "jsmith" }, Names(ActiveDirectoryManager.GetUsersByLastName(true, "smi", Domain)));
            Assert.Equal(new[] { "jsmith" }, Names(ActiveDirectoryManager.GetUserBySID(true, JohnSid, Domain)));

            // a user with no names or domain is passed over
            all.Add(ActiveDirectoryManager.CreateUser("unnamed"));
            // A user created with no first name, last name or domain is skipped by each Find
            // method rather than making it fail.
            Assert.Equal("bjones", all.FindByFirstName("bo").Single().UserName);
            Assert.Single(all.FindByLastName("smi"));
            // The domain count drops by exactly one, the unnamed user, while every seeded user
            // still matches.
            Assert.Equal(all.Count - 1, all.FindByDomain("securities").Count);
        }

        [Fact]
        public void NewUserIsPersistedChangedAndDeleted()
        {
            // CreateUser only builds the object in memory; nothing reaches the directory until
            // Persist.
            ADUser user = ActiveDirectoryManager.CreateUser("newbie");
            user.FirstName = "New";
            user.LastName = "Bie";
            user.Email = "newbie@test.local";
            user.IsAccountActive = true;
            // On a new user, Persist creates it as CN=newbie under the Users container and gives
            // the object its SID, which 90 compares.
            Assert.True(ActiveDirectoryManager.Persist(user, Domain));

            ADUser stored = ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "newbie", Domain);
            Assert.Equal(stored.SID, user.SID);
            Assert.Equal("CN=newbie," + Users, stored.DistinguishedName, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("newbie@test.local", stored.Email);
            Assert.True(stored.IsAccountActive);
            Assert.StartsWith("S-1-5-21-1000-2000-3000-", stored.SID);
            // it has the configured new-user password
            Assert.Equal(LoginResult.LOGIN_OK, ActiveDirectoryManager.Login("newbie", "New-user-1", Domain));
            // A second Persist of a user that now exists updates it in place rather than creating
            // another.
            stored.Title = "Trainee";
            Assert.True(ActiveDirectoryManager.Persist(stored, Domain));

            ADUser john = ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "jsmith", Domain);
            // John's title stays changed in the store for the rest of the run.
            john.Title = "Manager";
            Assert.True(ActiveDirectoryManager.Persist(john, Domain));
            Assert.Equal("Manager", ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "jsmith", Domain).Title);

            // DeleteUser returns nothing, so the test checks UserExists afterwards.
            ActiveDirectoryManager.DeleteUser(UserLookupFilterType.UserName, "newbie", Domain);
            Assert.False(ActiveDirectoryManager.UserExists(UserLookupFilterType.UserName, "newbie", Domain));
        }

        [Fact]
        public void LoginPasswordsAndAccountState()
        {
            // Only a correct password on an active account gives LOGIN_OK; an inactive account
            // with the right password reports inactive.
            Assert.Equal(LoginResult.LOGIN_OK, ActiveDirectoryManager.Login("jsmith", "secret-1", Domain));
            Assert.Equal(LoginResult.LOGIN_USER_ACCOUNT_INACTIVE, ActiveDirectoryManager.Login("bjones", "secret-2", Domain));
            // A wrong password for a real user gets the same result as an unknown user name.
            Assert.Equal(LoginResult.LOGIN_USER_DOESNT_EXIST, ActiveDirectoryManager.Login("jsmith", "wrong", Domain));
            Assert.Equal(LoginResult.LOGIN_USER_DOESNT_EXIST, ActiveDirectoryManager.Login("nobody", "secret-1", Domain));
            // IsUserValid takes the domain key first; an unknown key gives false, not an
            // exception.
            Assert.False(ActiveDirectoryManager.IsUserValid("NOSUCHDOMAIN", "jsmith", "secret-1"));
            Assert.True(ActiveDirectoryManager.IsUserValid(Domain, "jsmith", "secret-1"));
            Assert.False(ActiveDirectoryManager.IsUserValid(Domain, "jsmith", "wrong"));
            // IsValidCredentials takes an LDAP path in place of a domain key.
            Assert.True(ActiveDirectoryManager.IsValidCredentials("LDAP://127.0.0.1", "jsmith", "secret-1"));
            Assert.False(ActiveDirectoryManager.IsValidCredentials("LDAP://127.0.0.1", "jsmith", "wrong"));

            // the account's other flags, here a password that never expires, stay as they are
            Func<System.DirectoryServices.DirectoryEntry> bob = () => new System.DirectoryServices.DirectoryEntry(
                "LDAP://127.0.0.1/CN=Bob Jones," + Users, "admin", "admin-password", System.DirectoryServices.AuthenticationTypes.Secure);
            // The factory opens a new entry on every call, so the reads at 130 and 133 see the
            // stored value rather than this entry's cached one.
            System.DirectoryServices.DirectoryEntry flagged = bob();
            // 66050 is 66048 plus 2; enabling must clear only the 2 and disabling must set it
            // back, leaving every other flag bit as stored.
            flagged.Properties["userAccountControl"].Value = 66050;
            flagged.CommitChanges();
            ActiveDirectoryManager.EnableUserAccount(UserLookupFilterType.UserName, "bjones", Domain);
            Assert.Equal(LoginResult.LOGIN_OK, ActiveDirectoryManager.Login("bjones", "secret-2", Domain));
            Assert.Equal(66048, bob().Properties["userAccountControl"].Value);
            ActiveDirectoryManager.DisableUserAccount(UserLookupFilterType.UserName, "bjones", Domain);
            Assert.False(ActiveDirectoryManager.GetUser(UserLookupFilterType.UserName, "bjones", Domain).IsAccountActive);
            // Disabling again also restores bjones to its seeded inactive state for the other
            // tests.
            Assert.Equal(66050, bob().Properties["userAccountControl"].Value);

            // The password is changed and then set back at 137, so the logins in other tests keep
            // working.
            Assert.True(ActiveDirectoryManager.SetPassword(UserLookupFilterType.UserName, "jsmith", "secret-9", Domain));
            Assert.Equal(LoginResult.LOGIN_OK, ActiveDirectoryManager.Login("jsmith", "secret-9", Domain));
            Assert.True(ActiveDirectoryManager.SetPassword(UserLookupFilterType.UserName, "jsmith", "secret-1", Domain));
            // An unknown user makes SetPassword return false instead of throwing.
            Assert.False(ActiveDirectoryManager.SetPassword(UserLookupFilterType.UserName, "nobody", "x", Domain));
            // The two-argument overload takes the domain key and a password and reports success.
            Assert.True(ActiveDirectoryManager.SetPassword(Domain, "domain-password"));
        }

        [Fact]
        public void GroupsAreCreatedFilledAndDeleted()
        {
            // Like CreateUser, CreateGroup only builds the group in memory until Persist stores it
            // and fills its SID.
            Group group = ActiveDirectoryManager.CreateGroup("Auditors");
            group.Description = "Audit";
            Assert.True(ActiveDirectoryManager.Persist(group, Domain));
            Group stored = ActiveDirectoryManager.GetGroup("Auditors", Domain);
            Assert.Equal(stored.SID, group.SID);
            Assert.Equal("Audit", stored.Description);
            // New groups are stored directly under DC=test,DC=local, not under the Users
            // container.
            System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry(
                "LDAP://127.0.0.1/CN=Auditors,DC=test,DC=local", "admin", "admin-password", System.DirectoryServices.AuthenticationTypes.Secure);
            // The stored groupType is read straight from the entry to check the value Persist
            // wrote.
            Assert.Equal(-2147483646, entry.Properties["groupType"].Value);
            Assert.StartsWith("S-1-5-21-1000-2000-3000-", stored.SID);
            stored.Description = "Internal audit";
            Assert.True(ActiveDirectoryManager.Persist(stored, Domain));
            Assert.Equal("Internal audit", ActiveDirectoryManager.GetGroup("Auditors", Domain).Description);

            Assert.True(ActiveDirectoryManager.GroupExists("Auditors", Domain));
            // All three groups are listed, sorted here, while the filtered call at 161 matches the
            // name prefix "Man" only.
            Assert.Equal(new[] { "Auditors", "Managers", "Staff" }, ActiveDirectoryManager.GetGroups(Domain).Select(g => g.Name).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "Managers" }, ActiveDirectoryManager.GetGroups("Man", Domain).Select(g => g.Name).ToArray());

            Assert.True(ActiveDirectoryManager.AddUserToGroup(UserLookupFilterType.UserName, "jsmith", "Auditors", Domain));
            // Adding to a group that does not exist returns false.
            Assert.False(ActiveDirectoryManager.AddUserToGroup(UserLookupFilterType.UserName, "jsmith", "Nobody", Domain));
            Assert.Contains("Auditors", ActiveDirectoryManager.GetUserGroups(UserLookupFilterType.UserName, "jsmith", Domain).Select(g => g.Name));
            Assert.Equal(new[] { "jsmith" }, Names(ActiveDirectoryManager.GetGroupUsers("Auditors", Domain)));
            Assert.True(ActiveDirectoryManager.RemoveUserFromGroup(UserLookupFilterType.UserName, "jsmith", "Auditors", Domain));
            // Once the last member is removed, the member list is empty rather than null.
            Assert.Empty(ActiveDirectoryManager.GetGroupUsers("Auditors", Domain));

            Assert.True(ActiveDirectoryManager.DeleteGroup("Auditors", Domain));
            Assert.False(ActiveDirectoryManager.GroupExists("Auditors", Domain));
            // Deleting a group that is already gone returns false, and so does persisting the
            // stale object at 173 instead of recreating it.
            Assert.False(ActiveDirectoryManager.DeleteGroup("Auditors", Domain));
            Assert.False(ActiveDirectoryManager.Persist(stored, Domain));
        }

        [Fact]
        public void GroupWalksFlatAndRecursive()
        {
            // bjones is a direct member of Managers only; Managers is itself in Staff, so the
            // recursive walk at 180 adds Staff.
            Assert.Equal(new[] { "Managers" }, ActiveDirectoryManager.GetUserGroups(UserLookupFilterType.UserName, "bjones", Domain, false).Select(g => g.Name).ToArray());
            Assert.Equal(new[] { "Managers", "Staff" }, ActiveDirectoryManager.GetUserGroups(UserLookupFilterType.UserName, "bjones", Domain, true).Select(g => g.Name).ToArray());

            ADUserCollection direct = new ADUserCollection();
            // This overload takes the group's SID and fills the collection passed in; without
            // recursion only jsmith is a direct user of Staff.
            ActiveDirectoryManager.GetGroupUsers(StaffSid, Domain, direct, false);
            Assert.Equal(new[] { "jsmith" }, Names(direct));
            ADUserCollection nested = new ADUserCollection();
            ActiveDirectoryManager.GetGroupUsers(StaffSid, Domain, nested, true);
            Assert.Equal(new[] { "bjones", "jsmith" }, Names(nested));

            ADUserCollection users = new ADUserCollection();
            GroupCollection groups = new GroupCollection();
            // Splits the direct members of Staff into users and groups; it returns false for an
            // unknown group at 194, and the same collections are passed in again there.
            Assert.True(ActiveDirectoryManager.GetGroupMembers("Staff", users, groups, Domain));
            Assert.Equal(new[] { "jsmith" }, Names(users));
            Assert.Equal(new[] { "Managers" }, groups.Select(g => g.Name).ToArray());
            Assert.False(ActiveDirectoryManager.GetGroupMembers("Nobody", users, groups, Domain));
        }

        [Fact]
        public void EntriesAreSearchedAndFoundBySID()
        {
            // The search matches names by prefix; for a user the entry's Name is the account name
            // and its Description is the display name.
            ADEntryCollection entries = ActiveDirectoryManager.GetUsersAndGroups("j", Domain);
            Assert.Equal(new[] { "jsmith" }, entries.Select(e => e.Name).ToArray());
            Assert.Equal("John Smith", entries[0].Description);
            Assert.Equal(new[] { "Managers" }, ActiveDirectoryManager.GetUsersAndGroups("Man", Domain).Select(e => e.Name).ToArray());

            // Looked up by SID, the same user has Name and Description the other way round from
            // the search at 200.
            ADEntry john = ActiveDirectoryManager.GetEntryBySID(JohnSid, Domain);
            Assert.Equal(Category.User, john.ObjectCategory);
            Assert.Equal("John Smith", john.Name);
            Assert.Equal("jsmith", john.Description);
            Assert.Equal(Category.Group, ActiveDirectoryManager.GetEntryBySID(StaffSid, Domain).ObjectCategory);
            // An unknown domain key gives null rather than an exception.
            Assert.Null(ActiveDirectoryManager.GetEntryBySID(JohnSid, "NOSUCHDOMAIN"));
        }

        [Fact]
        public void LookupDecryptsItsValues()
        {
            // The path is encrypted, then read back through the non-public DecryptedLDAPPath
            // property by reflection, since it has no public getter.
            ADLookup lookup = new ADLookup { EncryptedLDAPPath = BRIMEBEX.Security.Cryptography.CryptographyHelper.Encrypt("LDAP://127.0.0.1") };
            PropertyInfo decrypted = typeof(ADLookup).GetProperty("DecryptedLDAPPath", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal("LDAP://127.0.0.1", decrypted.GetValue(lookup));
            // Clear leaves EncryptedLDAPPath as an empty string, not null.
            lookup.Clear();
            Assert.Equal("", lookup.EncryptedLDAPPath);
        }

        [Fact]
        public void NetworkDomainsThatTheDirectoryKnows()
        {
            // the netapi32 stand-in names TEST and GHOST; the directory knows TEST only
            LookUpBECollection<string> domains = NetworkManager.GetCurrentDomains();
            // Only domains the directory knows are kept, and each one's ID holds its LDAP path.
            Assert.Equal(new[] { "TEST" }, domains.Select(d => d.Name).ToArray());
            Assert.Equal("LDAP://test.local", domains[0].ID);
        }
    }
}

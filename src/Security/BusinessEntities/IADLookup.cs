/*
 * Contract for an object that holds a directory path, user name and password, each as encrypted
 * text.
 */
namespace BRIMEBEX.Security.BusinessEntities
{
    #region IADLookup
    public interface IADLookup
    {
        string EncryptedLDAPPath { get; set; }
        string EncryptedUserName { get; set; }
        string EncryptedPassword { get; set; }
    }
    #endregion
}

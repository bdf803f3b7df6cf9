/*
 * Codes for Active Directory work: object categories, search and login outcomes, keys for looking
 * up a user, and internal account-status and group-scope values.
 */
namespace BRIMEBEX.Security.ActiveDirectory
{
    using System.DirectoryServices;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using System.Security.Principal;
    using BRIMEBEX;
    using BRIMEBEX.Enums;
    using BRIMEBEX.BusinessEntity;
    using BRIMEBEX.Security.BusinessEntities;


    #region Category
    public enum Category
    {
        /// <summary>
        /// Only User is tagged, with the text Person; the other categories carry no tag.
        /// </summary>
        [StringValue("Person")]
        User,
        Computer,
        Printer,
        Group
    }
    #endregion

    #region ADProcessResult
    public enum ADProcessResult
    {
        Success,
        MoreThan50Rows
    }
    #endregion

    #region LOGIN RESULT
    public enum LoginResult
    {
        LOGIN_OK,
        LOGIN_USER_DOESNT_EXIST,

        LOGIN_USER_ACCOUNT_INACTIVE
    }
    #endregion

    #region UserLookupFilterType
    public enum UserLookupFilterType
    {
        UserName,
        SID,
        DistinguishedName,
        PrincipalName
    }
    #endregion

    #region UserAccountControl

    /// <summary>
    /// Disable is Enable plus 2, that is, 546 against 544.
    /// </summary>
    internal enum UserStatus : int
        {
        /// <summary>
        /// 544
        /// </summary>
        Enable = 544,
        /// <summary>
        /// 546 
        /// </summary>
        Disable = 546,
    }
    #endregion

    #region ADAccountOptions
    /// <summary>
    /// Flags of the directory's userAccountControl attribute.
    /// </summary>
    internal enum ADAccountOptions : int
    {
        UF_ACCOUNTDISABLE = 0x0002
    }
    #endregion

    #region GroupScope
    
    internal enum GroupScope : int
    {
        /// <summary>
        /// Each value is above int.MaxValue, so the unchecked cast stores it as a negative int;
        /// 0x80000004 becomes -2147483644.
        /// </summary>
        ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = unchecked((int)0x80000004),

        ADS_GROUP_TYPE_GLOBAL_GROUP = unchecked((int)0x80000002),


        ADS_GROUP_TYPE_UNIVERSAL_GROUP = unchecked((int)0x80000008),

    } 
    #endregion

}

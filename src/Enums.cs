/*
 * Shared codes for the library: log destinations, directions, deployment environments, e-mail view
 * formats and comparison operators for directory searches. Members with explicit numbers keep
 * those numbers wherever they are declared, so any stored or compared value depends on them.
 */
using System;

namespace BRIMEBEX
{
    #region LogType
    /// <summary>
    /// Numbering starts at 1, so zero, the value of an unset LogType, matches no named member.
    /// </summary>
    public enum LogType
    {
        SecurityLog = 1,
        ApplicationLog = 2,
        SystemLog = 3,
        Database = 4,
        File = 5,
        Email = 6
    }
    #endregion
    #region Directions
    public enum Directions
    {
        /// <summary>
        /// Up is zero, while Down, Left and Right are the single bits 2, 4 and 8, so an unset
        /// Directions reads as Up.
        /// </summary>
        Up = 0x00, 
		Down = 0x00 + 0x02, 
		Left = 0x00 + 0x04, 
		Right = 0x00 + 0x08
    }
    #endregion
    #region ApplicationEnvironment
    /// <summary>
    /// Members take the implicit values 0 to 5 in declaration order, so inserting one shifts the
    /// numbers of all later members; Development, at zero, is the default.
    /// </summary>
    public enum ApplicationEnvironment
    {
        Development,
        UAT,
        Production,
        Staging,
        DR,
        Unknown,
    }
    #endregion
    #region AlternateViewType
    namespace Enums
    {
        /// <summary>
        /// Declared in a namespace nested inside BRIMEBEX, so its full name is
        /// BRIMEBEX.Enums.AlternateViewType.
        /// </summary>
        public enum AlternateViewType
        {
            PlainText,
            HTML
        }
    }
    #endregion
    #region MatchOperator
    /// <summary>
    /// Used for Match types in Active Directory Object Searching
    /// </summary>
    public enum MatchOperator
    {
        ///<summary>
        /// The value of the targeted attribute must equal the value 
        /// of the criteria value
        ///</summary>
        Equals = 0x01, 
        ///<summary>
        /// The value of the targeted attribute must not equal the value 
        /// of the criteria value
        ///</summary>
        NotEquals = 0x02, 
        ///<summary>
        /// The value of the targeted attribute must start with the value 
        /// of the criteria value
        ///</summary>
        StartsWith = 0x07, 
        ///<summary>
        /// The value of the targeted attribute must end with the value 
        /// of the criteria value
        ///</summary>
        EndsWith = 0x08,
        ///<summary>
        /// The value of the targeted attribute must contain the value 
        /// of the criteria value
        ///</summary>
        Contains = 0x09,
        ///<summary>
        /// The value of the targeted attribute must be greater than the value 
        /// of the criteria value
        ///</summary>
        GreaterThan = 0x03, 
        ///<summary>
        /// The value of the targeted attribute must be greater than or equal to 
        /// the value of the criteria value
        ///</summary>
        GreaterThanOrEquals = 0x04, 
        ///<summary>
        /// The value of the targeted attribute must be less than the value 
        /// of the criteria value
        ///</summary>
        LessThan = 0x05,
        ///<summary>
        /// The value of the targeted attribute must be less than or equal to 
        /// the value of the criteria value
        ///</summary>
        LessThanOrEquals = 0x06
    }
    #endregion

}

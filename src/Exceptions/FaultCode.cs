/*
 * Fault codes for WCF service faults; DataContract and EnumMember let both members cross a service
 * boundary by name.
 */
using System.Runtime.Serialization;
using System.ServiceModel;


namespace BRIMEBEX.Exceptions
{
    #region FaultCode
    [DataContract]
    public enum FaultCode
    {
        [EnumMember]
        ERROR,

        ///<summary>
        ///IncorrectParameter
        ///</summary>
        [EnumMember]
        INCORRECT_PARAMETER
    }
    #endregion
}

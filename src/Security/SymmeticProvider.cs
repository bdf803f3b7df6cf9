/*
 * Names the symmetric algorithms a caller can choose from: DES, RC2 and Rijndael.
 */
using System.Security.Cryptography;





namespace BRIMEBEX.Security
{
    #region Provider
    public enum SymmeticProvider
    {
        /// <summary>
        /// Data Encryption Standard
        /// </summary>
        DES,
        /// <summary>
        /// RC2
        /// </summary>
        RC2,
        /// <summary>
        /// Rijndael
        /// </summary>
        Rijndael
    }
    #endregion 
}

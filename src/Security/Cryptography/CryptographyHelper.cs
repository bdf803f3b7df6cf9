/*
 * Provides static string helpers: MD5 hex digests, Rijndael CBC encryption whose key and IV are
 * derived from a password, and TripleDES with a key and IV supplied by the caller. Every Rijndael
 * method uses one scheme: UTF-16 text, a derivation salt made of the password length's ASCII
 * digits, 32 derived bytes for the key, the next 16 for the IV, and Base64 ciphertext. The
 * single-argument overloads use the class's static key, set in the static constructor. The
 * two-argument overloads use the caller's password, which must be the same for Encrypt and
 * Decrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace BRIMEBEX.Security.Cryptography
{
    public static class CryptographyHelper 
    {
        #region Private Variable

        /// <summary>
        /// The password used by the single-argument Encrypt and Decrypt. It is assigned once,
        /// before the class is first used.
        /// </summary>
        static String PASSWORD_KEY;

        static CryptographyHelper()
        {
            PASSWORD_KEY = "PASSWORD_KEY_PLACEHOLDER";
        }

        #endregion

        #region MD5 Methods

        /// <summary>
        /// Creates an MD5 hash of the given input string.
        /// </summary>
        public static string ToMD5Hash(string input)
        {
            StringBuilder HashToString = new StringBuilder();

            //we are reading the data as Raw so we do not transfrom to unicode or ASCII
            byte[] InputBytes = System.Text.Encoding.Default.GetBytes(input);

            MD5 MD5hash = new MD5CryptoServiceProvider();
            MD5hash.ComputeHash(InputBytes, 0, InputBytes.Length);

            foreach (byte MD5Byte in MD5hash.Hash)
            {
                // Each digest byte becomes two uppercase hex digits, with single digits padded, so
                // byte 10 becomes "0A" and the 16-byte digest gives 32 characters.
                HashToString.Append(System.Convert.ToString(MD5Byte, 16).ToUpper().PadLeft(2, '0'));
            }

            MD5hash.Clear();

            return HashToString.ToString();
        }

        public static string ToMD5Hash(string input, string salt)
        {
            // The salt is appended before hashing, so ("abc", "x") hashes the same as "abcx".
            return ToMD5Hash(input + salt);
        }
        #endregion

        #region Rijndael Symmetric Methods
        /// <summary>
        /// Encrypt with a PASSWORD_KEY.
        /// </summary>
        public static string Encrypt(string input)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            RMCrypto.Mode = CipherMode.CBC;
            
            // UTF-16 encoding; Decrypt decodes with the same encoding, so the two must stay
            // matched.
            byte[] plainText = System.Text.Encoding.Unicode.GetBytes(input);
            // The salt is the password's length written as ASCII digits, so a 12-character
            // password gives the bytes of "12".
            byte[] Salt = Encoding.ASCII.GetBytes(PASSWORD_KEY.Length.ToString());

            PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(PASSWORD_KEY, Salt);

            // Order matters: the first GetBytes call supplies the 32-byte key and the second the
            // 16-byte IV. Decrypt must request them in the same order from the same password and
            // salt.
            ICryptoTransform Encryptor = RMCrypto.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
            MemoryStream memoryStream = new MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);

            cryptoStream.Write(plainText, 0, plainText.Length);
            // FlushFinalBlock writes the padded last block; reading the memory stream before this
            // call would leave those bytes out.
            cryptoStream.FlushFinalBlock();
            byte[] CipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();


            RMCrypto.Clear();

            return Convert.ToBase64String(CipherBytes);
        }

        /// <summary>
        /// Encrypt with a custom password.
        /// </summary>
        public static string Encrypt(string input, string password)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            RMCrypto.Mode = CipherMode.CBC;

            byte[] plainText = System.Text.Encoding.Unicode.GetBytes(input);
            // The caller's password drives both the salt and the key. A null password throws on
            // Length.
            byte[] Salt = System.Text.Encoding.ASCII.GetBytes(password.Length.ToString());

            PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(password, Salt);

            ICryptoTransform Encryptor = RMCrypto.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
            MemoryStream memoryStream = new MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);

            cryptoStream.Write(plainText, 0, plainText.Length);
            cryptoStream.FlushFinalBlock();
            byte[] CipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            

            RMCrypto.Clear();

            return Convert.ToBase64String(CipherBytes);
        }

        /// <summary>
        /// Decrypt with a PASSWORD_KEY.
        /// </summary>
        public static string Decrypt(string input)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            RMCrypto.Mode = CipherMode.CBC;

            // Invalid Base64 input throws FormatException here, before any decryption.
            byte[] cipherText = Convert.FromBase64String(input);
            byte[] Salt = Encoding.ASCII.GetBytes(PASSWORD_KEY.Length.ToString());

            PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(PASSWORD_KEY, Salt);

            ICryptoTransform Decryptor = RMCrypto.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
            MemoryStream memoryStream = new MemoryStream(cipherText);

            CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);

            // The buffer is sized to the ciphertext, because the padded ciphertext is never
            // shorter than the plaintext it holds.
            byte[] plainText = new byte[cipherText.Length];
            int decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);
            memoryStream.Close();
            cryptoStream.Close();

            RMCrypto.Clear();

            // Only the decryptedCount bytes actually read are decoded, so the unused tail of the
            // buffer is excluded.
            return Encoding.Unicode.GetString(plainText, 0, decryptedCount);
        }

        /// <summary>
        /// Decrypt with a custom password.
        /// </summary>
        public static string Decrypt(string input, string password)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            RMCrypto.Mode = CipherMode.CBC;

            byte[] cipherText = Convert.FromBase64String(input);
            // The salt and the key derivation must match those of the two-argument Encrypt call
            // that produced the input.
            byte[] Salt = Encoding.ASCII.GetBytes(password.Length.ToString());

            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(password, Salt);

            ICryptoTransform Decryptor = RMCrypto.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
            MemoryStream memoryStream = new MemoryStream(cipherText);

            CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);

            byte[] plainText = new byte[cipherText.Length];
            int decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);
            memoryStream.Close();
            cryptoStream.Close();

            RMCrypto.Clear();

            return Encoding.Unicode.GetString(plainText, 0, decryptedCount);
        }
        #endregion

        #region TripleDES Symmetric Methods
        /// <summary>
        /// Encrypts a value using TripleDES. Expects a 16 or 24 byte key and an 8 byte initialisation vector.
        /// </summary>
        public static string EncryptTripleDES(string value, byte[] key, byte[] initialisationVector)
        {
            // Null or empty input throws ArgumentNullException instead of producing ciphertext.
            if (!String.IsNullOrEmpty(value))
            {
                TripleDESCryptoServiceProvider DESCrypto = new TripleDESCryptoServiceProvider();
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, DESCrypto.CreateEncryptor(key, initialisationVector), CryptoStreamMode.Write);

                // StreamWriter writes UTF-8 by default, and DecryptTripleDES reads the text back
                // with a default StreamReader.
                StreamWriter writer = new StreamWriter(cryptoStream);
                writer.Write(value);
                writer.Flush();
                // The writer flush pushes the buffered characters into the crypto stream, then
                // FlushFinalBlock adds the padded last block; both are needed before the bytes are
                // read.
                cryptoStream.FlushFinalBlock();

                memoryStream.Flush();
                
                // GetBuffer returns the whole internal array, which can be longer than the data,
                // so only Length bytes are encoded.
                return Convert.ToBase64String(memoryStream.GetBuffer(), 0, Convert.ToInt32(memoryStream.Length));
            }
            else
                throw new ArgumentNullException("Cannot encrypt a null or empty string");
        }

        /// <summary>
        /// Decrypts a value using TripleDES. Expects a 16 or 24 byte key and an 8 byte initialisation vector. 
        /// Requirements: key and initialisation vector used when the value was encypted.
        /// </summary>
        public static string DecryptTripleDES(string value, byte[] key, byte[] initialisationVector)
        {
            // Needs the same key and IV that encrypted the value; it reads the decrypted stream to
            // its end and returns the text.
            if (!String.IsNullOrEmpty(value))
            {
                TripleDESCryptoServiceProvider DESCrypto = new TripleDESCryptoServiceProvider();
                byte[] buffer = Convert.FromBase64String(value);
                MemoryStream memoryStream = new MemoryStream(buffer);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, DESCrypto.CreateDecryptor(key, initialisationVector), CryptoStreamMode.Read);

                StreamReader reader = new StreamReader(cryptoStream);
                return reader.ReadToEnd();
            }
            else
                throw new ArgumentNullException("Cannot decrypt a null or empty string");
        }
        #endregion

       
    }
}

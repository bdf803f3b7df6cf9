/*
 * Tests for the security helpers. They check that StringEncryption round-trips text with its
 * default and each named provider, and that isDecryptable answers false instead of failing. They
 * check the MD5 and salted MD5 helpers, the Rijndael helpers with and without a password, the
 * TripleDES helpers with caller-supplied key bytes, and the bounds of the RNG methods. Each test
 * builds its own objects, so the tests do not depend on one another.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using BRIMEBEX.Security;
using BRIMEBEX.Security.Cryptography;
using Xunit;

namespace BRIMEBEX.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void StringEncryptionDefaultIsDes()
        {
            StringEncryption encryption = new StringEncryption();
            string cipher = encryption.Encrypt("key", "secret text");
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", encryption.Decrypt("key", cipher));
            // isDecryptable must return false, not throw, for a wrong key and for text that is not
            // Base64.
            Assert.True(encryption.isDecryptable("key", cipher));
            Assert.False(encryption.isDecryptable("other", cipher));
            Assert.False(encryption.isDecryptable("key", "not base64!"));
        }

        [Theory]
        [InlineData(SymmeticProvider.DES, "DLSJhd1ekDt9Xxxwr5LTxQ==")]
        [InlineData(SymmeticProvider.RC2, "a53fFaOUiqloj2f0DG05og==")]
        [InlineData(SymmeticProvider.Rijndael, "ss85s2Lm4eOn60bnit6kzw==")]
        public void StringEncryptionProvidersRoundTrip(SymmeticProvider provider, string eightCharacterKeyCipher)
        {
            StringEncryption encryption = new StringEncryption(provider);
            string cipher = encryption.Encrypt("pass-key", "hello provider");
            // A fixed expected cipher means the same key and text always give the same output, so
            // key and IV derivation must stay deterministic for each provider.
            Assert.Equal(eightCharacterKeyCipher, cipher);
            Assert.Equal("hello provider", new StringEncryption(provider).Decrypt("pass-key", cipher));
            Assert.NotEqual(cipher, new StringEncryption().Encrypt("pass-key", "hello provider"));

            // keys longer than the largest legal size, and shorter than a block
            foreach (string key in new[] { "a-key-of-21-character", "winter" })
                Assert.Equal("hello provider", encryption.Decrypt(key, encryption.Encrypt(key, "hello provider")));
        }

        [Fact]
        public void MD5Hash()
        {
            // The digest is 32 uppercase hex characters with no separators.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CryptographyHelper.ToMD5Hash("abc"));
            // The salt is simply appended, so "abc" salted with "salt" must hash like "abcsalt".
            Assert.Equal(CryptographyHelper.ToMD5Hash("abcsalt"), CryptographyHelper.ToMD5Hash("abc", "salt"));
        }

        [Fact]
        public void RijndaelWithBuiltInAndGivenPassword()
        {
            string cipher = CryptographyHelper.Encrypt("plain");
            Assert.NotEqual("plain", cipher);
            Assert.Equal("plain", CryptographyHelper.Decrypt(cipher));

            string withPassword = CryptographyHelper.Encrypt("plain", "pw");
            Assert.NotEqual(cipher, withPassword);
            Assert.Equal("plain", CryptographyHelper.Decrypt(withPassword, "pw"));
            // ThrowsAny accepts any exception type, so the test does not depend on how a wrong
            // password fails.
            Assert.ThrowsAny<Exception>(() => CryptographyHelper.Decrypt(withPassword, "wrong"));
        }

        [Fact]
        public void TripleDESRoundTrip()
        {
            // 24 key bytes give the three 8-byte DES keys that TripleDES takes, and the 8-byte IV
            // matches its 64-bit block.
            byte[] key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();
            byte[] iv = Enumerable.Range(1, 8).Select(i => (byte)i).ToArray();
            string cipher = CryptographyHelper.EncryptTripleDES("value", key, iv);
            Assert.NotEqual("value", cipher);
            Assert.Equal("value", CryptographyHelper.DecryptTripleDES(cipher, key, iv));
            // Empty plaintext is rejected as ArgumentNullException, not encrypted to an empty
            // cipher.
            Assert.Throws<ArgumentNullException>(() => CryptographyHelper.EncryptTripleDES("", key, iv));
        }

        [Fact]
        public void RNGStaysInItsRange()
        {
            for (int i = 0; i < 500; i++)
            {
                // Assert.InRange includes both ends, so these checks accept the upper bound and do
                // not prove that it is excluded; 500 draws only sample the range.
                Assert.InRange(RNG.Next(), 0, int.MaxValue);
                Assert.InRange(RNG.Next(9), 0, 9);
                Assert.InRange(RNG.Next(5, 10), 5, 10);
            }
        }
    }
}

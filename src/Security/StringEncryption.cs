/*
 * Encrypts strings to Base64 and decrypts them back with a symmetric cipher. When an algorithm is
 * given, by enum or as an instance, EncryptMain and DecryptMain derive both key and IV from the
 * key string through GetLegalKey and GetLegalIV. With the parameterless constructor, Encrypt and
 * Decrypt use DES instead, with the key padded by CheckKey and cut to 8 characters and a fixed IV.
 * A string decrypts only with the same key and the same constructor choice used to encrypt it.
 */
namespace BRIMEBEX.Security 
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public class StringEncryption
	{
        SymmetricAlgorithm mCryptoService = null;

		public StringEncryption() 
		{
			mCryptoService = null;
		}

        /// <summary>
        /// An enum value not matched here leaves mCryptoService null, so Encrypt and Decrypt take
        /// the DES path.
        /// </summary>
        public StringEncryption(SymmeticProvider pNetSelected) 
		{
			switch (pNetSelected) 
			{
				case SymmeticProvider.DES:
					mCryptoService = new DESCryptoServiceProvider();
					break;
				
				case SymmeticProvider.RC2:
					mCryptoService = new RC2CryptoServiceProvider();
					break;
				
				case SymmeticProvider.Rijndael:
					mCryptoService = new RijndaelManaged();
					break;
			}
		}

		public StringEncryption(System.Security.Cryptography.SymmetricAlgorithm ServiceProvider) 
		{
            this.mCryptoService = ServiceProvider;
		}

		private byte[] GetLegalKey(string pKey) 
		{
			string sTemp;
			if ((mCryptoService.LegalKeySizes.Length > 0))
			{
				int lKeySize = mCryptoService.LegalKeySizes[0].MinSize;
				// Grows the size from the algorithm's minimum by its skip step until it covers the
				// key's bits or hits the maximum. For Rijndael (128 to 256, step 64), a
				// 20-character key is 160 bits, so 128 grows to 192 and the key is space-padded to
				// 24 characters. Longer keys are cut at the maximum.
				while ((pKey.Length * 8) > lKeySize && lKeySize < mCryptoService.LegalKeySizes[0].MaxSize)
				{
					lKeySize = lKeySize + mCryptoService.LegalKeySizes[0].SkipSize;
				}
				sTemp = pKey.PadRight((lKeySize / 8), ' ').Substring(0, lKeySize / 8);
			}
			else
			{
				sTemp = pKey;
			}

			return ASCIIEncoding.ASCII.GetBytes(sTemp);
		}

		/// <summary>One block of the key's bytes, zero-filled where the key is shorter than a block.</summary>
		private byte[] GetLegalIV(byte[] pKey) 
		{
			byte[] bIV = new byte[mCryptoService.BlockSize / 8];
			Array.Copy(pKey, bIV, Math.Min(pKey.Length, bIV.Length));
			return bIV;
		}

		private string EncryptMain(string Key, string Source) 
		{
			byte[] bIn = Encoding.UTF8.GetBytes(Source);
			MemoryStream ms = new MemoryStream();
			byte[] bKey = this.GetLegalKey(Key);

            this.mCryptoService.Key = bKey;
            this.mCryptoService.IV = this.GetLegalIV(bKey);
			ICryptoTransform encryptor = this.mCryptoService.CreateEncryptor();
			CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
			cs.Write(bIn, 0, bIn.Length);
			cs.FlushFinalBlock();

			// GetBuffer can be longer than the data written, so only ms.Length bytes are encoded.
			byte[] bOut = ms.GetBuffer();
			int i = (int)ms.Length;

			return Convert.ToBase64String(bOut, 0, i);
		}

		private string DecryptMain(string Key, string Source) 
		{
			byte[] bTemp = Convert.FromBase64String(Source);
			MemoryStream ms = new MemoryStream(bTemp, 0, bTemp.Length);
			byte[] bKey = this.GetLegalKey(Key);
            this.mCryptoService.Key = bKey;
            this.mCryptoService.IV = this.GetLegalIV(bKey);
			ICryptoTransform encryptor = mCryptoService.CreateDecryptor();
			CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(cs);
			return sr.ReadToEnd();
		}


		private string CheckKey(string pKey) 
		{
			// Pads short keys with '%' to at least 8 characters; Encrypt and Decrypt then take the
			// first 8, so longer keys are cut.
			return pKey.PadRight(8, '%');
		}

		public string Decrypt(string pEncryptionKey, string pStringToDecrypt) 
		{
			if (mCryptoService != null) 
			{
				return this.DecryptMain(pEncryptionKey, pStringToDecrypt);
			}

			pEncryptionKey = this.CheckKey(pEncryptionKey);

			byte[] lkey = new byte[0];
			byte[] lIV = new byte[]{10, 20, 30, 40, 50, 60, 70, 80};
			byte[] inputBytes = new byte[pStringToDecrypt.Length];

			//set the private key
			lkey = Encoding.UTF8.GetBytes(pEncryptionKey.Substring(0, 8));

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			inputBytes = Convert.FromBase64String(pStringToDecrypt);
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(lkey, lIV), CryptoStreamMode.Write);
			cs.Write(inputBytes, 0, inputBytes.Length);
			cs.FlushFinalBlock();
			Encoding encoding = Encoding.UTF8;
			return encoding.GetString(ms.ToArray());
		}

		public string Encrypt(string pEncryptionKey, string pStringToEncrypt) 
		{
			if (mCryptoService != null) 
			{
				return this.EncryptMain(pEncryptionKey, pStringToEncrypt);
			}

			pEncryptionKey = this.CheckKey(pEncryptionKey);

			byte[] lkey = new byte[0];
			byte[] lIV = new byte[]{10, 20, 30, 40, 50, 60, 70, 80};

			lkey = Encoding.UTF8.GetBytes(pEncryptionKey.Substring(0, 8));
			 
			byte[] inputBytes;
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			inputBytes = Encoding.UTF8.GetBytes(pStringToEncrypt);
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(lkey, lIV), CryptoStreamMode.Write);
			cs.Write(inputBytes, 0, inputBytes.Length);
			cs.FlushFinalBlock();
			return Convert.ToBase64String(ms.ToArray());
		}

		/// <summary>
		/// Reports whether Decrypt succeeds with this key. Any exception, such as invalid Base64 or
		/// a failed decryption, gives false.
		/// </summary>
		public bool isDecryptable(string pEncryptionKey, string pStringToDecrypt) 
		{		
			try 
			{
				this.Decrypt(pEncryptionKey, pStringToDecrypt);
				return true;
			}
			catch 
			{
				return false;
			}
		}
	}
}

/*
 * Encrypts and decrypts strings and files with symmetric ciphers, offering each operation as one
 * overload with key material fixed inside the method and one that takes a caller's password or key
 * string. The string methods derive a 32-byte key and a 16-byte IV from a password with
 * PasswordDeriveBytes, run Rijndael with zero padding, and carry ciphertext as Base64 text. The
 * file methods stream the input in 64-byte chunks through a CryptoStream into an output file that
 * is emptied first, using the platform's default symmetric algorithm with a 16-byte key and IV.
 * Decrypting needs the same key material the matching encrypt overload used, and GenerateByteKey
 * builds that material for the password-based file overloads.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WrenchBizLogic
{
	internal class Cryptography
	{
		/// <summary>
		/// Turns a key string into 16 bytes by parsing each of its first 16 characters as a decimal
		/// number on its own, so only digit characters contribute their value. Any other character
		/// fails TryParse, which writes 0. For example, "12x4" yields bytes 1, 2, 0, 4 followed by
		/// twelve zero bytes from the fresh array. A null string throws when Length is read.
		/// </summary>
		private byte[] GenerateByteKey(string vsIn)
		{
			int liCtr = 0;
			int liLen = 0;
			byte[] lbtKey;
			byte[] lbtKeyTruncated = new byte[16];

			lbtKey = lbtKeyTruncated;

			// convert the incoming string to a byte array, but only 
			// as much as needed and truncated
			liLen = vsIn.Length;
			// Caps the parse at the 16 slots of the array, so characters past the sixteenth are
			// ignored and the index cannot run off the end.
			if (liLen > 16)
				liLen = 16;
			// Each character is parsed as a one-character string, so "7" gives 7. Multi-digit runs
			// are never combined: "12" gives 1 and 2, not 12.
			for (liCtr = 0; liCtr < liLen; liCtr++)
				byte.TryParse(vsIn[liCtr].ToString(), out lbtKey[liCtr]);

			return lbtKey;
		}

		/// <summary>
		/// Encrypts the UTF-16 bytes of the input under a key and IV derived from the key string
		/// inside this method, and returns Base64 text that the one-argument DecryptString
		/// reverses.
		/// </summary>
		public string EncryptString(string sInputString)   /*METHOD1 USES A HARDCODED KEY*/
		{
			string EncryptStringReturn = string.Empty;

			string Key = "KEY_PLACEHOLDER_";

			RijndaelManaged RijndaelCipher = null;
			ICryptoTransform Encryptor = null;
			MemoryStream MemStream = null;
			CryptoStream CryptStream = null;
			byte[] PlainText, Salt, CipherBytes;
			PasswordDeriveBytes SecurityKey = null;

			try
			{
				//Setup Rijndael Class to Create Crypto Stream
				RijndaelCipher = new RijndaelManaged();
				// Zero padding fills the last block with zero bytes rather than recording a pad
				// length, so the decrypted bytes end in zeros that DecryptString has to strip.
				RijndaelCipher.Padding = PaddingMode.Zeros;
				PlainText = System.Text.Encoding.Unicode.GetBytes(sInputString);
				// The salt is the ASCII digits of the key's length, so it changes only when that
				// length changes. A 7-character key gives the single salt byte for "7".
				Salt = System.Text.ASCIIEncoding.ASCII.GetBytes(
						Key.Length.ToString());
				// The key and IV are drawn one after the other from the same PasswordDeriveBytes
				// instance: 32 bytes for the key, then the next 16 for the IV. Decryption must
				// draw them in that same order and with those same sizes, or it gets different
				// values.
				SecurityKey = new PasswordDeriveBytes(Key, Salt);

				//Create Encryptor, Memory and Crypto Stream
				Encryptor = RijndaelCipher.CreateEncryptor(
						SecurityKey.GetBytes(32), SecurityKey.GetBytes(16));
				MemStream = new MemoryStream();
				CryptStream = new CryptoStream(MemStream, Encryptor, CryptoStreamMode.Write);

				//Start Encrypting
				CryptStream.Write(PlainText, 0, PlainText.Length);
				// FlushFinalBlock pads and encrypts the last partial block. Reading MemStream
				// before this call would miss that block.
				CryptStream.FlushFinalBlock();

				//Returned Encrypted String
				CipherBytes = MemStream.ToArray();
				MemStream.Close();
				CryptStream.Close();
				// With zero padding, "abc" becomes 6 UTF-16 bytes, padded to one 16-byte block.
				// Base64 turns those 16 bytes into 24 characters.
				EncryptStringReturn = Convert.ToBase64String(CipherBytes);
			}
			finally
			{
				SecurityKey = null;
				Encryptor = null;
				MemStream = null;
				CryptStream = null;
				RijndaelCipher = null;
			}

			return EncryptStringReturn;
		}

		public string EncryptString(string sInputString, string sPassword) /*METHOD2 USES A USER DEFINED KEY*/
		{
			// Same steps as the one-argument overload, but the caller's password supplies both the
			// PasswordDeriveBytes secret and, through its length, the salt.
			string EncryptStringReturn = string.Empty;

			//See METHOD1 SUMMARY
			RijndaelManaged RijndaelCipher = new RijndaelManaged();
			ICryptoTransform Encryptor = null;
			MemoryStream MemStream = null;
			CryptoStream CryptStream = null;
			byte[] PlainText, Salt, CipherBytes;
			PasswordDeriveBytes SecurityKey = null;

			try
			{
				RijndaelCipher = new RijndaelManaged();
				RijndaelCipher.Padding = PaddingMode.Zeros;
				PlainText = System.Text.Encoding.Unicode.GetBytes(sInputString);
				// A null password throws here, before any encryption starts. An 8-character
				// password gives the salt "8".
				Salt = System.Text.ASCIIEncoding.ASCII.GetBytes(
						sPassword.Length.ToString());
				SecurityKey = new PasswordDeriveBytes(sPassword, Salt);

				Encryptor = RijndaelCipher.CreateEncryptor(
						SecurityKey.GetBytes(32), SecurityKey.GetBytes(16));
				MemStream = new MemoryStream();
				CryptStream = new CryptoStream(MemStream, Encryptor, CryptoStreamMode.Write);

				CryptStream.Write(PlainText, 0, PlainText.Length);
				CryptStream.FlushFinalBlock();

				CipherBytes = MemStream.ToArray();
				MemStream.Close();
				CryptStream.Close();
				EncryptStringReturn = Convert.ToBase64String(CipherBytes);
			}
			finally
			{
				SecurityKey = null;
				Encryptor = null;
				MemStream = null;
				CryptStream = null;
				RijndaelCipher = null;
			}

			return EncryptStringReturn;
		}

		/// <summary>
		/// Encrypts a whole file with the 16-byte key and IV arrays declared below. The result can
		/// be read back by the two-argument DecryptFile.
		/// </summary>
		public void EncryptFile(string sInputFileName, string sOutputFileName, ref string rsError) /*METHOD1 USES A HARDCODED KEY*/
		{
			byte[] DataToWrite = new byte[64];
			long position = 0;
			int BytesRead = 0;
			long FileLength = 0;
			FileStream InputFileStream = null;
			FileStream OutputFileStream = null;
			SymmetricAlgorithm Algorithm = null;
			CryptoStream StreamToWrite = null;

			//used by Key and IV
			byte[] PublicKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			byte[] SecretKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		
			try
			{
				InputFileStream = new FileStream(sInputFileName, FileMode.Open, FileAccess.Read);

				//If Output File Does Not Exist it will be Created!
				OutputFileStream = new FileStream(sOutputFileName, FileMode.OpenOrCreate, FileAccess.Write);
				// OpenOrCreate keeps an existing file's bytes, so the length is set to zero first.
				// Without this, a shorter new output would leave old bytes after it.
				OutputFileStream.SetLength(0);
				FileLength = InputFileStream.Length;

				//Creating a Crypto Stream
				Algorithm = SymmetricAlgorithm.Create();
				// SymmetricAlgorithm.Create() returns the platform's default algorithm with its
				// default mode and padding. DecryptFile makes the same call, so both sides match
				// only while that default stays the same.
				StreamToWrite = new CryptoStream(OutputFileStream, Algorithm.CreateEncryptor(PublicKey, SecretKey), CryptoStreamMode.Write);

				// Copies the input 64 bytes at a time until the count of bytes read reaches the
				// length measured before the loop. A 150-byte file is read as 64, 64 and 22 bytes.
				while (position < FileLength)
				{
					BytesRead = InputFileStream.Read(DataToWrite, 0, 64);
					StreamToWrite.Write(DataToWrite, 0, BytesRead);
					position = position + BytesRead;
				}
			}
			finally
			{
				// The CryptoStream is closed first so it writes its final padded block into the
				// output file before that file is closed.
				if (StreamToWrite != null) StreamToWrite.Close();
				if (OutputFileStream != null) OutputFileStream.Close();
				if (InputFileStream != null) InputFileStream.Close();
				InputFileStream = null;
				OutputFileStream = null;
				Algorithm = null;
				StreamToWrite = null;
			}
		}

		public void EncryptFile(string sInputFileName, string sOutputFileName, string sPassword) /*METHOD2 USES A USER DEFINED KEY*/
		{
			byte[] DataToWrite = new byte[64];
			long position = 0;
			int BytesRead = 0;
			long FileLength = 0;

			byte[] KEY = null;
			FileStream InputFileStream = null;
			FileStream OutputFileStream = null;
			SymmetricAlgorithm Algorithm = null;
			CryptoStream StreamToWrite = null;
			//USED FOR __IV__
			byte[] IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			try
			{
				// The cipher key comes from the digits of the password (see GenerateByteKey),
				// while the IV is fixed. Decrypting needs the same password string.
				KEY = GenerateByteKey(sPassword);
				InputFileStream = new FileStream(sInputFileName, FileMode.Open, FileAccess.Read);

				//If Output File Does Not Exist it will be Created!
				OutputFileStream = new FileStream(sOutputFileName, FileMode.OpenOrCreate, FileAccess.Write);
				OutputFileStream.SetLength(0);
				FileLength = InputFileStream.Length;

				//Creating a Crypto Stream
				Algorithm = SymmetricAlgorithm.Create();
				StreamToWrite = new CryptoStream(OutputFileStream, Algorithm.CreateEncryptor(KEY, IV), CryptoStreamMode.Write);

				while (position < FileLength)
				{
					BytesRead = InputFileStream.Read(DataToWrite, 0, 64);
					StreamToWrite.Write(DataToWrite, 0, BytesRead);
					position = position + BytesRead;
				}
			}
			finally
			{
				if (StreamToWrite != null) StreamToWrite.Close();
				if (OutputFileStream != null) OutputFileStream.Close();
				if (InputFileStream != null) InputFileStream.Close();
				InputFileStream = null;
				OutputFileStream = null;
				Algorithm = null;
				StreamToWrite = null;
			}
		}

		/// <summary>
		/// Reverses the one-argument EncryptString by deriving the same key and IV from the same
		/// key string and salt.
		/// </summary>
		public string DecryptString(string sInputString) /*METHOD1 USES A HARDCODED KEY*/
		{
			string DecryptStringReturn = string.Empty;

			string Key = "KEY_PLACEHOLDER_";

			//See EncryptString Method1 Summary
			RijndaelManaged RijndaelCipher = null;
			ICryptoTransform Decryptor = null;
			MemoryStream MemStream = null;
			CryptoStream CryptStream = null;
			byte[] CipherText, Salt, DecryptText;
			int lDecCnt = 0;

			try
			{
				RijndaelCipher = new RijndaelManaged();
				RijndaelCipher.Padding = PaddingMode.Zeros;
				// Input that is not valid Base64 throws FormatException here, before any stream is
				// opened.
				CipherText = Convert.FromBase64String(sInputString);
				Salt = System.Text.ASCIIEncoding.ASCII.GetBytes(
						Key.Length.ToString());
				PasswordDeriveBytes SecurityKey = new PasswordDeriveBytes(Key, Salt);

				Decryptor = RijndaelCipher.CreateDecryptor(
						SecurityKey.GetBytes(32), SecurityKey.GetBytes(16));
				MemStream = new MemoryStream(CipherText);
				CryptStream = new CryptoStream(MemStream, Decryptor, CryptoStreamMode.Read);

				// The plaintext can be no longer than the ciphertext, so a buffer of ciphertext
				// length holds everything. Only the lDecCnt bytes that Read reports are decoded.
				DecryptText = new byte[CipherText.Length];
				lDecCnt = CryptStream.Read(DecryptText, 0, DecryptText.Length);
				MemStream.Close();
				CryptStream.Close();
				// Decoding the zero padding as UTF-16 gives trailing '\0' characters, and TrimEnd
				// removes them. Any '\0' that ended the original plaintext is removed with them.
				DecryptStringReturn = System.Text.Encoding.Unicode.GetString(DecryptText, 0, lDecCnt).TrimEnd('\0');
			}
			finally
			{
				Decryptor = null;
				MemStream = null;
				CryptStream = null;
				RijndaelCipher = null;
			}

			return DecryptStringReturn;
		}

		/// <summary>
		/// Reverses the two-argument EncryptString, using the same password to rebuild the salt,
		/// key and IV.
		/// </summary>
		public string DecryptString(string sInputString, string sPassword) /*METHOD2 USES A USER DEFINED KEY*/
		{
			string DecryptStringReturn = string.Empty;

			//See EncryptString METHOD1 Summary
			RijndaelManaged RijndaelCipher = null;
			ICryptoTransform Decryptor = null;
			MemoryStream MemStream = null;
			CryptoStream CryptStream = null;
			byte[] CipherText, Salt, DecryptText;


			try
			{
				RijndaelCipher = new RijndaelManaged();
				RijndaelCipher.Padding = PaddingMode.Zeros;
				CipherText = Convert.FromBase64String(sInputString);
				Salt = System.Text.ASCIIEncoding.ASCII.GetBytes(
						sPassword.Length.ToString());
				PasswordDeriveBytes SecurityKey = new PasswordDeriveBytes(sPassword, Salt);

				Decryptor = RijndaelCipher.CreateDecryptor(
						SecurityKey.GetBytes(32), SecurityKey.GetBytes(16));
				MemStream = new MemoryStream(CipherText);
				CryptStream = new CryptoStream(MemStream, Decryptor, CryptoStreamMode.Read);

				DecryptText = new byte[CipherText.Length];
				int DecryptedCount = CryptStream.Read(DecryptText, 0, DecryptText.Length);
				MemStream.Close();
				CryptStream.Close();
				// No '\0' trimming is done here, so zero padding decoded as UTF-16 stays at the
				// end of the returned string.
				DecryptStringReturn = System.Text.Encoding.Unicode.GetString(DecryptText, 0, DecryptedCount);
			}
			finally
			{
				Decryptor = null;
				MemStream = null;
				CryptStream = null;
				RijndaelCipher = null;
			}

			return DecryptStringReturn;
		}

		/// <summary>
		/// Decrypts a file written by the two-argument EncryptFile, using the same 16-byte key and
		/// IV arrays.
		/// </summary>
		public void DecryptFile(string sInputFileName, string sOutputFileName)  /*METHOD1 USES A HARDCODED KEY*/
		{
			int BytesRead = 0;
			long position = 0;
			long FileLength = 0;
			byte[] DataToWrite = new byte[64];

			byte[] PublicKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			byte[] SecretKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			
			FileStream fsInput = null;
			FileStream fsOutput = null;
			SymmetricAlgorithm Algorithm = null;
			CryptoStream cs = null;

			try
			{
				fsInput = new FileStream(sInputFileName, FileMode.Open, FileAccess.Read);

				//If Output File Does Not Exist it will be Created!
				fsOutput = new FileStream(sOutputFileName, FileMode.OpenOrCreate, FileAccess.Write);
				fsOutput.SetLength(0);
				FileLength = fsInput.Length;

				//Creating a Crypto Stream
				Algorithm = SymmetricAlgorithm.Create();
				// The decryptor sits on the write side: ciphertext written into cs comes out as
				// plaintext in fsOutput.
				cs = new CryptoStream(fsOutput, Algorithm.CreateDecryptor(PublicKey, SecretKey), CryptoStreamMode.Write);

				while (position < FileLength)
				{
					BytesRead = fsInput.Read(DataToWrite, 0, 64);
					cs.Write(DataToWrite, 0, BytesRead);
					position = position + BytesRead;
				}
			}
			finally
			{
				// Closing cs processes the final block and can throw if the ciphertext or key does
				// not match. The inner finally still closes both file streams when that happens.
				try
				{
					if (cs != null) cs.Close();
				}
				finally
				{
					if (fsOutput != null) fsOutput.Close();
					if (fsInput != null) fsInput.Close();
				}
				fsInput = null;
				fsOutput = null;
				Algorithm = null;
				cs = null;
			}
		}

		/// <summary>
		/// Decrypts a file written by the three-argument EncryptFile. vsKey goes through
		/// GenerateByteKey in the same way as the password did during encryption.
		/// </summary>
		public void DecryptFile(string sInputFileName, string sOutputFileName, string vsKey) /*METHOD2 USES A USER DEFINED KEY*/
		{
			int BytesRead = 0;
			long position = 0;
			long FileLength = 0;
			byte[] DataToWrite = new byte[64];
			byte[] lbtKey = null;
			//used for __IV__
			byte[] IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			FileStream fsInput = null;
			FileStream fsOutput = null;
			SymmetricAlgorithm Algorithm = null;
			CryptoStream cs = null;

			try
			{
				// The key is built before any file is opened, so a null key string throws without
				// creating or emptying the output file.
				lbtKey = GenerateByteKey(vsKey);

				fsInput = new FileStream(sInputFileName, FileMode.Open, FileAccess.Read);

				//If Output File Does Not Exist it will be Created!
				fsOutput = new FileStream(sOutputFileName, FileMode.OpenOrCreate, FileAccess.Write);
				fsOutput.SetLength(0);
				FileLength = fsInput.Length;

				//Creating a Crypto Stream
				Algorithm = SymmetricAlgorithm.Create();
				cs = new CryptoStream(fsOutput, Algorithm.CreateDecryptor(lbtKey, IV), CryptoStreamMode.Write);

				while (position < FileLength)
				{
					BytesRead = fsInput.Read(DataToWrite, 0, 64);
					cs.Write(DataToWrite, 0, BytesRead);
					position = position + BytesRead;
				}
			}
			finally
			{
				try
				{
					if (cs != null) cs.Close();
				}
				finally
				{
					if (fsOutput != null) fsOutput.Close();
					if (fsInput != null) fsInput.Close();
				}
				fsInput = null;
				fsOutput = null;
				Algorithm = null;
				cs = null;
			}
		}
	}
}

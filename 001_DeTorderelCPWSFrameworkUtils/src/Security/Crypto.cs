/*
 * Encrypts a string into a file with DES and decrypts such a file back into a string, using one
 * key string that the caller's encoding turns into bytes for both key and IV. Encryption and
 * decryption must be given the same key string and encoding. GenerateKey produces a key string
 * that survives ASCII encoding unchanged. Crypto errors are logged; encryption reports them in a
 * Result, while decryption returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Text;

using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace De.Torderel.CPWS.Framework.Utils.Security
{
    public static class Crypto
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);

        public static string GenerateKey()
        {
            var des = DES.Create();
            DESCryptoServiceProvider desCSP = (DESCryptoServiceProvider)des;
            byte[] key = desCSP.Key;
            // Clearing the top bit keeps each byte in 0–127, so ASCII maps every byte to one
            // character and back without change; e.g. 0xC5 becomes 0x45.
            for (int i = 0; i < key.Length; i++)
                key[i] &= 0x7F;
            return Encoding.ASCII.GetString(key);
        }

        public static Result EncryptString(string strInput, string strOutputFile, Encoding enc, string strKey)
        {
            // Starts as failure and becomes true only after the whole string has been written.
            Result oResult = new Result(false, string.Empty);

            try
            {
                // FileMode.Create replaces an existing file. Only CryptographicException is
                // caught, so I/O errors reach the caller.
                using (FileStream fsStream = new FileStream(strOutputFile, FileMode.Create, FileAccess.Write))
                {
                    DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();

                    // DES takes only 8-byte keys and IVs, so strKey must encode to exactly 8 bytes
                    // under enc, otherwise these setters throw CryptographicException.
                    cryptic.Key = enc.GetBytes(strKey);
                    cryptic.IV = enc.GetBytes(strKey);

                    ICryptoTransform decr = cryptic.CreateEncryptor();

                    CryptoStream encStream = new CryptoStream(fsStream, decr, CryptoStreamMode.Write);
                    byte[] byInput = enc.GetBytes(strInput);
                    encStream.Write(byInput, 0, byInput.Length);
                    // Closing the CryptoStream pads and writes the final block, without which the
                    // file would be incomplete.
                    encStream.Close();

                    fsStream.Close();
                }

                oResult.OpSucceeded = true;
            }
            catch (CryptographicException ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Crypto EncryptString: " + ex.Message);
                oResult.OpSucceeded = false;
                oResult.ErrMsg = "Crypto EncryptString: " + ex.Message;
            }

            return oResult;
        }

        public static string DecryptFile(string strInputFile, Encoding enc, string strKey)
        {
            // Stays null when a CryptographicException occurs, such as bad padding from a wrong
            // key.
            string strReturn = null;

            try
            {
                using (FileStream fsInput = new FileStream(strInputFile, FileMode.Open, FileAccess.Read))
                {
                    DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();

                    cryptic.Key = enc.GetBytes(strKey);
                    cryptic.IV = enc.GetBytes(strKey);

                    ICryptoTransform encr = cryptic.CreateDecryptor();

                    CryptoStream decStream = new CryptoStream(fsInput, encr, CryptoStreamMode.Read);

                    using (StreamReader srInput = new StreamReader(decStream, enc))
                    {
                        string strOutput = srInput.ReadToEnd();
                        strReturn = strOutput;
                    }

                    fsInput.Close();
                    decStream.Close();
                }
            }
            catch (CryptographicException ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Crypto DecryptString: " + ex.Message);
            }

            return strReturn;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace De.Torderel.CPWS.Framework.Utils
{
    /// <summary>
    /// provides Functions for Encryption and Decryption of Strings 
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// safely removes data from memory
        /// </summary>
        /// <param name="Destination">Pointer to dataitem</param>
        /// <param name="Length">Length of data to be overwritten</param>
        /// <returns>true if operation succeeded</returns>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, Int32 Length);

        /// <summary>
        /// generates a new Key for CPWS
        /// </summary>
        /// <returns>new key</returns>
        public static string GenerateKey()
        {

            DESCryptoServiceProvider desKey =
                (DESCryptoServiceProvider)DES.Create();

            return Encoding.ASCII.GetString(desKey.Key);
        }

        /// <summary>
        ///Encrypt incoming string in chosen Encoding with given Key and save it
        /// </summary>
        /// <param name="strInput">string to be encrypted</param>
        /// <param name="strOutputFile">file for saving cipher</param>
        /// <param name="enc">encoding used for encryption</param>
        /// <param name="strKey">key used for encryption</param>
        /// <returns>Succes</returns>
        public static Result EncryptString(String strInput, String strOutputFile, Encoding enc, String strKey)
        {
            Result result = new Result(false, string.Empty);
            try
            {

                FileStream fsOutput = new FileStream(strOutputFile, FileMode.Create, FileAccess.Write);


                ICryptoTransform transform = new DESCryptoServiceProvider
                {
                    Key = enc.GetBytes(strKey),
                    IV = enc.GetBytes(strKey)

                }.CreateEncryptor();

                CryptoStream cryptostream = new CryptoStream(fsOutput, transform, CryptoStreamMode.Write);

                Byte[] bytearrayinput = enc.GetBytes(strInput);
                cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);
                cryptostream.Close();
                fsOutput.Close();

                result.OpSucceeded = true;

            }
            catch (CryptographicException ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Crypto EncryptString: " + ex.Message);
                result.OpSucceeded = false;
                result.ErrMsg = "Crypto EncryptString: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 1. Reads CPWS cipher from file, 2. decrypts it with given key (as bytearray), 3. returns the plain data
        /// </summary>
        /// <param name="strInputFile">file to be read</param>
        /// <param name="enc">encoding used for decryption</param>
        /// <param name="strKey">key used for decryption</param>
        /// <returns>decrypted data or null</returns>
        public static String DecryptFile(String strInputFile, Encoding enc, String strKey)
        {
            string strPlainData = null;
            try
            {


                FileStream CipherText = new FileStream(strInputFile, FileMode.Open, FileAccess.Read);

                ICryptoTransform transform = new DESCryptoServiceProvider
                {
                    Key = enc.GetBytes(strKey),
                    IV = enc.GetBytes(strKey)

                }.CreateDecryptor();

                CryptoStream cryptostream = new CryptoStream(CipherText, transform, CryptoStreamMode.Read);

                strPlainData = new StreamReader(cryptostream, enc).ReadToEnd();

                CipherText.Close();
                cryptostream.Close();
            }
            catch (CryptographicException ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Crypto DecryptString: " + ex.Message);
            }
            return strPlainData;
        }
    }
}

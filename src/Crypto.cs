using System;
using System.Text;
using System.Security.Cryptography;


namespace eBuzz.Common
{
    /// <summary>
    /// This base strategy returns the message unchanged and ignores the key.
    /// </summary>
    public class Crypto
    {
        public virtual String Encrypt(String Message, String Key)
        {
            return Message;
        }

        public virtual String Decrypt(String Message, String Key)
        {
            return Message;
        }
    }

    public class TDESCrypto : Crypto
    {
        public override String Encrypt(String Message, String Key)
        {
            Byte[] Results;

            UTF8Encoding UTF8 = new UTF8Encoding();

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // Every passphrase maps to a 16-byte key, and a null Key throws ArgumentNullException
            // here.
            Byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Key));

            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            // ECB uses no IV, so the same message and key always produce the same Base64 output.
            // Decrypt must use the same mode and padding.
            TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            Byte[] DataToEncrypt = UTF8.GetBytes(Message);
            try
            {
                using (ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor())
                {
                    // PKCS7 always pads up to the next 8-byte block. A 5-byte message becomes 8
                    // bytes (12 Base64 characters), and an 8-byte message becomes 16 bytes (24
                    // characters).
                    Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
                }
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            return System.Convert.ToBase64String(Results);
        }

        public override String Decrypt(String Message, String Key)
        {
            Byte[] Results;

            UTF8Encoding UTF8 = new UTF8Encoding();

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // Uses the same key derivation as Encrypt. Input that is not Base64 throws
            // FormatException, and a different passphrase typically fails on padding with
            // CryptographicException.
            Byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(Key));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the decoder
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            // Step 4. Convert the input string to a byte[]
            Byte[] DataToDecrypt = System.Convert.FromBase64String(Message);
            // Step 5. Attempt to decrypt the string
            try
            {
                using (ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor())
                {
                    Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
                }
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            // Step 6. Return the decrypted string in UTF8 format
            return UTF8.GetString(Results);
        }
    }
}

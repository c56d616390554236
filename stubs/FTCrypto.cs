// Stand-in for FT.Crypto: the stored form of contact numbers and e-mails. Compress gives the GZip
// of the UTF-8 text; in Encrypted mode the compressed bytes are also enciphered with AES.
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace FT.Crypto
{
    public class FTCrypto
    {
        public enum CryptoMode
        {
            RawData,
            Encrypted
        }

        private static readonly byte[] bytKey = Encoding.ASCII.GetBytes("FTCryptoContactK");
        private static readonly byte[] bytIV = Encoding.ASCII.GetBytes("FTCryptoContactV");

        private readonly CryptoMode eMode;

        public FTCrypto(CryptoMode eCryptoMode)
        {
            eMode = eCryptoMode;
        }

        public byte[] Compress(string strData)
        {
            MemoryStream oOutput = new MemoryStream();
            using (GZipStream oZip = new GZipStream(oOutput, CompressionMode.Compress))
            {
                byte[] bytData = Encoding.UTF8.GetBytes(strData);
                oZip.Write(bytData, 0, bytData.Length);
            }
            byte[] bytCompressed = oOutput.ToArray();
            if (eMode == CryptoMode.Encrypted)
            {
                using (Aes oAes = Aes.Create())
                {
                    bytCompressed = oAes.CreateEncryptor(bytKey, bytIV).TransformFinalBlock(bytCompressed, 0, bytCompressed.Length);
                }
            }
            return bytCompressed;
        }

        public string UnCompress(byte[] bytData)
        {
            if (eMode == CryptoMode.Encrypted)
            {
                using (Aes oAes = Aes.Create())
                {
                    bytData = oAes.CreateDecryptor(bytKey, bytIV).TransformFinalBlock(bytData, 0, bytData.Length);
                }
            }
            using (GZipStream oZip = new GZipStream(new MemoryStream(bytData), CompressionMode.Decompress))
            using (StreamReader oReader = new StreamReader(oZip, Encoding.UTF8))
            {
                return oReader.ReadToEnd();
            }
        }
    }
}

/*
 * Checks the crypto helpers: TDESCrypto must decrypt only with the key it encrypted with,
 * CommonMethods.DecryptPassword must read a fixed cipher text, and CommonMethods.Compress and
 * UnCompress must round-trip in both contact encryption modes.
 */
using System.Security.Cryptography;
using eBuzz.Common;
using FT.Crypto;
using Xunit;

namespace eBuzz.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void TDESCryptoDecryptsOnlyWithItsKey()
        {
            TDESCrypto oCrypto = new TDESCrypto();
            string strCipher = oCrypto.Encrypt("9800000001|Hello", "key-one");

            Assert.Equal("9800000001|Hello", oCrypto.Decrypt(strCipher, "key-one"));
            // A wrong key must throw CryptographicException rather than return other text.
            Assert.Throws<CryptographicException>(() => oCrypto.Decrypt(strCipher, "key-two"));
        }

        [Fact]
        public void DecryptPasswordReadsAValueEncipheredWithTheZeroKey()
        {
            // DES-CBC with the zero key and IV, PKCS7 padded, made outside .NET.
            Assert.Equal("WEBADMIN|Server=localhost", CommonMethods.DecryptPassword("At/WpJgNuZ/Fzyf1Uo4sQupI4b15QFX6tqFDPfRYlaj="));
        }

        [Theory]
        [InlineData(FTCrypto.CryptoMode.RawData)]
        [InlineData(FTCrypto.CryptoMode.Encrypted)]
        public void CompressRoundTripsAndBadBytesGiveEmpty(FTCrypto.CryptoMode eMode)
        {
            FTCrypto.CryptoMode ePrevious = GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE;
            // Compress and UnCompress read this static setting, so the test sets it and restores
            // it in finally, so that later tests see the previous mode.
            GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE = eMode;
            try
            {
                byte[] bytStored = CommonMethods.Compress("user@example.com");

                Assert.Equal("user@example.com", CommonMethods.UnCompress(bytStored));
                // Bytes that cannot be read must give an empty string, not an exception, while a
                // null input must give null.
                Assert.Equal("", CommonMethods.UnCompress(new byte[] { 1, 2, 3, 4, 5 }));
                Assert.Null(CommonMethods.UnCompress(null));
            }
            finally
            {
                GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE = ePrevious;
            }
        }
    }
}

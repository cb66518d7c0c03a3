/*
 * Checks that SecureUtil's encryption round-trips, also through a SecureString, and that
 * SecureUtil and EncryptionManager both return null for non-ASCII, empty or null text and for an
 * empty cipher.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using DravoNor.ZENTENIA.Util;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    // Stored passwords and the record maximum go through SecureUtil (Base64 over EncryptionManager).
    public class SecureUtilTests
    {
        [Fact]
        public void EncryptedStringDecryptsToThePlainText()
        {
            string stored = SecureUtil.EncryptString("Passw0rd!");

            Assert.NotEqual("Passw0rd!", stored);
            Assert.Equal("Passw0rd!", SecureUtil.DecryptString(stored));
            Assert.Equal("Passw0rd!", SecureUtil.GetSecureString(SecureUtil.ConvertSecureString(SecureUtil.DecryptString(stored))));
        }

        [Theory]
        [InlineData("パスワード")]
        [InlineData("")]
        [InlineData(null)]
        public void NonAsciiOrBlankIsNotEncrypted(string plain)
        {
            // Japanese text gives null just as blank input does, so it is refused rather than
            // encoded.
            Assert.Null(EncryptionManager.Encrypt(plain));
            Assert.Null(SecureUtil.EncryptString(plain));
        }

        [Fact]
        public void BlankCipherIsNotDecrypted()
        {
            Assert.Null(EncryptionManager.Decrypt(new byte[0]));
            Assert.Null(SecureUtil.DecryptString(""));
        }
    }
}

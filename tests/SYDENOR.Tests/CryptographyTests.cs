using System;
using System.Security.Cryptography;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Credentials here are the test's own; the product's come from the Cryptography_Credentials
    /// prefab.
    /// </summary>
    public class CryptographyTests
    {
        private const string PASSWORD = "test password";
        private const string SALT = "test salt";
        private const string IV = "0123456789abcdef";

        /// <summary>
        /// The cases cover JSON text, non-ASCII characters and the empty string. Even an empty
        /// input must give a ciphertext that differs from it.
        /// </summary>
        [Theory]
        [InlineData("{\"name\":\"Scenario 1\"}")]
        [InlineData("Accentué, 16 octets")]
        [InlineData("")]
        public void EncryptedText_DecryptsToTheSameText(string text)
        {
            var encrypted = Cryptography.Encrypt(text, PASSWORD, SALT, IV);

            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Cryptography.Decrypt(encrypted, PASSWORD, SALT, IV));
        }

        [Fact]
        public void LongText_DecryptsWhole()
        {
            // A long text whose last character is non-ASCII checks that nothing is dropped at the
            // end.
            var text = new string('x', 5000) + "é";

            Assert.Equal(text, Cryptography.Decrypt(Cryptography.Encrypt(text, PASSWORD, SALT, IV), PASSWORD, SALT, IV));
        }

        [Fact]
        public void WrongPassword_IsRejected()
        {
            var encrypted = Cryptography.Encrypt("{\"name\":\"Scenario 1\"}", PASSWORD, SALT, IV);

            // ThrowsAny also accepts subclasses of CryptographicException, whichever one a wrong
            // key raises.
            Assert.ThrowsAny<CryptographicException>(() => Cryptography.Decrypt(encrypted, "other password", SALT, IV));
        }
    }
}

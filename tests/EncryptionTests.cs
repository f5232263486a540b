/*
 * Checks that Encryption round-trips text under the same key and gives empty output for empty
 * input.
 */
using MD5lib;
using Xunit;

namespace Connection_Monitor.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            Encryption objEncryption = new Encryption();
            string strCipher = objEncryption.Encrypt("secret password", "W1AW");
            // The cipher text is expected to be an asterisk followed by lowercase hex digits only.
            Assert.Matches("^\\*[0-9a-f]+$", strCipher);
            Assert.NotEqual("secret password", strCipher);
            Assert.Equal("secret password", objEncryption.Decrypt(strCipher, "W1AW"));
            // Decrypting with a different callsign as the key must not give the text back.
            Assert.NotEqual("secret password", objEncryption.Decrypt(strCipher, "K1ABC"));
            Assert.True(objEncryption.TestEncryption());
        }

        [Fact]
        public void EmptyTextOrKeyGivesEmpty()
        {
            Encryption objEncryption = new Encryption();
            Assert.Equal("", objEncryption.Encrypt("", "W1AW"));
            Assert.Equal("", objEncryption.Encrypt("text", ""));
            Assert.Equal("", objEncryption.Decrypt("", "W1AW"));
            // A null key counts the same as an empty one.
            Assert.Equal("", objEncryption.Decrypt("*00", null));
        }
    }
}

/*
 * Encrypts and decrypts strings with AES in counter mode under a key stretched from a password.
 * Encrypt derives the key, draws a fresh random nonce and returns "*" followed by the hex of the
 * nonce and then the ciphertext. Decrypt reverses that layout with the same key derivation, so
 * both sides need the same password. TestEncryption runs one round trip.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using System.Text;

namespace MD5lib
{
    public class Encryption
    {
        /// <summary>
        /// Nonce length in bytes. Encrypt writes the nonce in front of the ciphertext and Decrypt
        /// reads it back from the same offset.
        /// </summary>
        private const int NonceByteSize = 8;
        private const int KeyBitSize = 128;
        private const int Iterations = 10000;

        /// <summary>
        /// Every call uses this salt, so a given password always derives the same key. Decrypt
        /// depends on this because the salt is not stored with the ciphertext.
        /// </summary>
        private static readonly byte[] FixedSalt = Encoding.UTF8.GetBytes("StaticSalt123");

        /// <summary>
        /// Encrypts the specified plain text and returns the ciphertext as a hex string.
        /// </summary>
        /// <param name="plainText">The clear text string to encrypt.</param>
        /// <param name="EncryptionKey">The cleartext UTF-8 Encryption Key to use to transform the string.</param>
        /// <returns>The ciphertext as a hex string with an asterisk prefix.</returns>
        public string Encrypt(string plainText, string EncryptionKey)
        {
            // Null or empty text or password yields an empty string. Decrypt maps the same inputs
            // back to empty, so an empty round trip still matches.
            if (plainText == null || plainText == ""
                || EncryptionKey == null || EncryptionKey == "")
                return "";

            byte[] key = DeriveKey(EncryptionKey);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

            // A new random nonce on each call means encrypting the same text twice gives different
            // output.
            byte[] nonce = new byte[NonceByteSize];
            new SecureRandom().NextBytes(nonce);

            BufferedBlockCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new AesEngine()));
            cipher.Init(true, new ParametersWithIV(new KeyParameter(key), nonce));
            // Counter mode adds no padding, so the ciphertext is as long as the plaintext. DoFinal
            // adds whatever ProcessBytes held back.
            byte[] cipherBytes = new byte[cipher.GetOutputSize(plainBytes.Length)];
            int processLen = cipher.ProcessBytes(plainBytes, 0, plainBytes.Length, cipherBytes, 0);
            int finalLen = processLen + cipher.DoFinal(cipherBytes, processLen);

            // Example: "Hello" is 5 bytes, so 8 + 5 = 13 bytes, which is 26 hex digits, or 27
            // characters with the asterisk.
            byte[] combined = new byte[nonce.Length + finalLen];
            Buffer.BlockCopy(nonce, 0, combined, 0, nonce.Length);
            Buffer.BlockCopy(cipherBytes, 0, combined, nonce.Length, finalLen);

            return "*" + Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(combined);
        }

        /// <summary>
        /// Decrypts the specified ciphertext (as a hex string) to its plaintext string representation.
        /// </summary>
        /// <param name="hexInput">Cipher text value in hex (with * prefix)</param>
        /// <param name="EncryptionKey">The cleartext UTF-8 Encryption Key to be decoded.</param>
        /// <returns>The string representation of the decrypted data.</returns>
        public string Decrypt(string hexInput, string EncryptionKey)
        {
            if (hexInput == null || hexInput == ""
                || EncryptionKey == null || EncryptionKey == "")
                return "";

            byte[] key = DeriveKey(EncryptionKey);

            // The asterisk is optional; input without it is decoded as it stands.
            if (hexInput[0] == '*')
                hexInput = hexInput.Substring(1);

            byte[] combined = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(hexInput);

            byte[] nonce = new byte[NonceByteSize];
            // The decoded bytes must hold at least the nonce; everything after the first 8 bytes
            // is ciphertext.
            byte[] cipherBytes = new byte[combined.Length - NonceByteSize];
            Buffer.BlockCopy(combined, 0, nonce, 0, NonceByteSize);
            Buffer.BlockCopy(combined, NonceByteSize, cipherBytes, 0, cipherBytes.Length);

            BufferedBlockCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new AesEngine()));
            // There is no authentication tag, so a wrong password still decrypts, giving different
            // text rather than an error.
            cipher.Init(false, new ParametersWithIV(new KeyParameter(key), nonce));
            byte[] output = new byte[cipher.GetOutputSize(cipherBytes.Length)];
            int processLen = cipher.ProcessBytes(cipherBytes, 0, cipherBytes.Length, output, 0);
            int finalLen = processLen + cipher.DoFinal(output, processLen);

            return Encoding.UTF8.GetString(output, 0, finalLen);
        }

        /// <summary>
        /// Runs PKCS#5 scheme 2 (PBKDF2) over the fixed salt for 10000 iterations and returns a
        /// 16-byte AES key.
        /// </summary>
        private byte[] DeriveKey(string EncryptionKey)
        {
            Pkcs5S2ParametersGenerator pkcs5 = new Pkcs5S2ParametersGenerator();
            byte[] keyData = PbeParametersGenerator.Pkcs5PasswordToUtf8Bytes(EncryptionKey.ToCharArray());
            pkcs5.Init(keyData, FixedSalt, Iterations);
            return ((KeyParameter)pkcs5.GenerateDerivedParameters("AES", KeyBitSize)).GetKey();
        }

        /// <summary>
        /// Round-trips a fixed string under a fixed password and reports whether decryption returns
        /// the original text.
        /// </summary>
        public bool TestEncryption()
        {
            string baseString = "Hello, Bouncy Castle!";
            string password = "My secret key";
            string Encrypted = Encrypt(baseString, password);
            string Decrypted = Decrypt(Encrypted, password);

            if (Decrypted == baseString)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

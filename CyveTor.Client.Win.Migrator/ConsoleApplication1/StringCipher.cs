/*
 * Triple DES string encryption and decryption using a key and IV taken from shared string table
 * entries; text is UTF-8 and ciphertext is Base64, so Decrypt reverses Encrypt.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ConsoleApplication1
{
    internal static class StringCipher
    {
        [DebuggerNonUserCode]
        [DebuggerStepThrough]
        internal static string Decrypt(string text)
        {
            var provider = new TripleDESCryptoServiceProvider();
            var key = StringTable.GetString(684);
            // Each table character is cast to a byte, keeping only its low eight bits, so key and
            // IV byte lengths equal the string lengths.
            var decryptor = provider.CreateDecryptor(key.Select(c => (byte)c).ToArray(), StringTable.GetString(733).Select(c => (byte)c).ToArray());
            // Throws FormatException when the input is not valid Base64.
            var encryptedBytes = Convert.FromBase64String(text);
            var decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
            return Encoding.UTF8.GetString(decryptedBytes);
        }

        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        internal static string Encrypt(string text)
        {
            var provider = new TripleDESCryptoServiceProvider();
            var keyBytes = StringTable.GetString(684).Select(c => (byte)c).ToArray();
            var ivBytes = StringTable.GetString(733).Select(c => (byte)c).ToArray();
            var encryptor = provider.CreateEncryptor(keyBytes, ivBytes);
            var plainBytes = Encoding.UTF8.GetBytes(text);
            // Base64 output lets the ciphertext travel as a string and feed straight back into
            // Decrypt.
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
        }
    }
}

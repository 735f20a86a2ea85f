/*
 * Password-based encryption of strings. The password is stretched into a 256-bit key, and Encrypt
 * prepends a fresh random IV to the CBC ciphertext, which Decrypt splits off again before
 * decrypting. Text is converted with UTF-16 (UnicodeEncoding) both ways, so Decrypt expects the
 * byte layout that Encrypt produces.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SyviMex.Maproom
{
    public class Crypto
    {
        private RijndaelManaged rijndael;
        private UnicodeEncoding encoding;
        public Crypto()
        {
            encoding = new UnicodeEncoding();
            rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.PKCS7;
            // A 256-bit block is larger than AES allows, so the IV is 32 bytes and the ciphertext
            // is plain Rijndael, not AES.
            rijndael.BlockSize = 256;
        }

        private static byte[] CreateKey(string password)
        {
            byte[] keyBytes = new byte[16] { 0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00,
                                        0x00, 0x00, 0x00, 0x00};
            const int Iterations = 487;
            using (Rfc2898DeriveBytes derivedKey = new Rfc2898DeriveBytes(password, keyBytes, Iterations))
            {
                // The 32 bytes give the 256-bit key. The same password always yields the same key,
                // so decryption needs only the password and the stored IV.
                return derivedKey.GetBytes(32);
            }
        }

        public byte[] Encrypt(string valueToEncrypt, string password)
        {
            rijndael.GenerateIV();
            rijndael.Key = CreateKey(password);
            byte[] plainText = encoding.GetBytes(valueToEncrypt);
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            using (MemoryStream mStream = new MemoryStream())
            using (CryptoStream cStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write))
            {
                cStream.Write(plainText, 0, plainText.Length);
                cStream.FlushFinalBlock();
                mStream.Position = 0;
                // The output holds the IV first (32 bytes) and then the padded ciphertext, and
                // Decrypt relies on this order.
                byte[] saltedCipherBytes = new byte[rijndael.IV.Length + mStream.Length];
                Buffer.BlockCopy(rijndael.IV, 0, saltedCipherBytes, 0, rijndael.IV.Length);
                mStream.Read(saltedCipherBytes, rijndael.IV.Length, (int)mStream.Length);
                rijndael.Dispose();
                return saltedCipherBytes;
            }
        }

        public string Decrypt(byte[] saltedCipher, string password, out bool success)
        {
            success = false;
            rijndael.Key = CreateKey(password);
            // BlockSize is in bits, so 256 / 8 gives the 32-byte IV length that Encrypt wrote at
            // the front.
            byte[] iv = new byte[rijndael.BlockSize / 8];
            // Input shorter than the IV gives a negative array length and throws here, outside the
            // try block.
            byte[] cipherText = new byte[saltedCipher.Length - iv.Length];
            Buffer.BlockCopy(saltedCipher, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(saltedCipher, iv.Length, cipherText, 0, cipherText.Length);

            rijndael.IV = iv;

            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            using (MemoryStream mStream = new MemoryStream())
            {
                try
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Write))
                    {
                        cStream.Write(cipherText, 0, cipherText.Length);
                        cStream.FlushFinalBlock();
                        mStream.Position = 0;
                        byte[] decryptedBytes = new byte[mStream.Length];
                        mStream.Read(decryptedBytes, 0, decryptedBytes.Length);
                        rijndael.Dispose();
                        success = true;
                        return encoding.GetString(decryptedBytes);
                    }
                }
                catch (CryptographicException e)
                {
                    // With a wrong password or damaged data, the padding check usually fails. Then
                    // success stays false and the returned string carries the exception message
                    // and stack trace instead of plaintext.
                    return string.Format("{0}\r\n{1}\r\n{2}", e.Message, e.StackTrace, e.Data);
                }
                catch (Exception e)
                {
                    return string.Format("{0}\r\n{1}\r\n{2}", e.Message, e.StackTrace, e.Data);
                }
            }



        }
    }

}

using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The save file format: the UTF-8 text encrypted with AES-256 (CBC, PKCS7) under the app's key,
/// a fresh IV in front of the cipher text, all as Base64. Decrypt throws on anything else, which
/// the loaders treat as a corrupt save.
/// </summary>
public class EncryptorImpl : Encryptor
{
    const int IV_LENGTH = 16;

    // The key is the SHA-256 of a fixed app phrase, so every install reads every save.
    static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("idle farm save game v20"));

    public string Encrypt(string plainText)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] cipher;
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
            byte[] result = new byte[IV_LENGTH + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, result, 0, IV_LENGTH);
            Buffer.BlockCopy(cipher, 0, result, IV_LENGTH, cipher.Length);
            return Convert.ToBase64String(result);
        }
    }

    public string Decrypt(string cipherText)
    {
        byte[] data = Convert.FromBase64String(cipherText);
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] iv = new byte[IV_LENGTH];
            Buffer.BlockCopy(data, 0, iv, 0, IV_LENGTH);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, IV_LENGTH, data.Length - IV_LENGTH);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}

/// <summary>
/// Turns the save text into the stored file format and back.
/// </summary>
public interface Encryptor
{
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}

namespace ProfilePersistence
{
    /// <summary>
    /// Profiles are saved as plain XML and never encrypted, so no saved text can be decrypted.
    /// </summary>
    public class Encryptor
    {
        /// <summary>
        /// Always fails with a null result; the caller treats the text as a corrupted file.
        /// </summary>
        public bool Decrypt(string iEncryptedText, out string outText)
        {
            outText = null;
            return false;
        }
    }
}

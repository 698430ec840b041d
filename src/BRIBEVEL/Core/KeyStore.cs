namespace BRIBEVEL.Core
{
    /// <summary>
    /// Maps object keys to what is stored for them in a document, made fresh for each document.
    /// Keys are stored as they are, so writing and reading stay symmetric.
    /// </summary>
    public class KeyStore
    {
        public string Add(string key)
        {
            return key;
        }

        public string Get(string stored)
        {
            return stored;
        }
    }
}

using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
    // Encrypts what the client keeps in its cache (the drama manifests): AES with a key made of the
    // app's master key and the file's own key.
    public static class Crypt
    {
        public enum CRYPT_TYPE
        {
            AES_128,
            AES_256,
        }

        public static readonly string MasterKey = "QuavoTo.Manifest";

        public static byte[] EncryptAES(byte[] data, string masterKey, string key, CRYPT_TYPE type)
        {
            using (var aes = Create(masterKey, key, type))
            {
                return aes.EncryptCbc(data, aes.IV);
            }
        }

        public static byte[] DecryptAES(byte[] data, string masterKey, string key, CRYPT_TYPE type)
        {
            using (var aes = Create(masterKey, key, type))
            {
                return aes.DecryptCbc(data, aes.IV);
            }
        }

        static Aes Create(string masterKey, string key, CRYPT_TYPE type)
        {
            var aes = Aes.Create();
            var secret = SHA256.HashData(Encoding.UTF8.GetBytes(masterKey + ":" + key));
            aes.Key = type == CRYPT_TYPE.AES_256 ? secret : secret[..16];
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(key + ":" + masterKey));
            return aes;
        }
    }
}

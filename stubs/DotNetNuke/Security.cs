// Stand-in for DotNetNuke's PortalSecurity, which can't be had here.
namespace DotNetNuke.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// AES with a key derived from the key string and a random IV kept in front of the cipher
    /// text, all as Base64.
    /// </summary>
    public class PortalSecurity
    {
        public string Encrypt(string key, string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;
            using (Aes aes = CreateAes(key))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(data);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public string Decrypt(string key, string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;
            byte[] all = Convert.FromBase64String(data);
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(all, iv, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}

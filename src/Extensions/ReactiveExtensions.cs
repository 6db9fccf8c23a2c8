using System.Security.Cryptography;
using System.Text;

namespace EvraDex.Extensions
{
    public static class ReactiveExtensions
    {
        /// <summary>
        /// The stored form of a password: its SHA-256 (UTF-8) as lowercase hex, so the settings
        /// never hold the clear password. A typed password is checked by comparing its stored
        /// form with the setting. An empty password stays empty, the windows' "no password".
        /// </summary>
        public static string PasswordDecode(this string password)
        {
            if (string.IsNullOrEmpty(password))
                return "";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }
    }
}

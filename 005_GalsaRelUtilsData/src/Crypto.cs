using System;
using System.Security.Cryptography;
using System.Text;

namespace GalsaRel.Utils.Security
{
    /// <summary>
    /// One-way password transform: the stored value is the Base64 SHA-256 of a fixed salt and the
    /// password, so the same password always gives the same value to compare in SQL.
    /// </summary>
    public class Crypto
    {
        private const string Salt = "LobbyCentral.tblUser:";

        public static string EncryptPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Salt + password)));
            }
        }
    }
}

/*
 * Computes an MD5 or SHA-1 digest of a file's bytes and returns it as lowercase hex text, two
 * characters per byte; both methods open, hash, close and format in the same order.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UpdateFirmaCYLARIA.Master
{
    /// <summary>
    /// Calcula los hash de archivos en formato hexadecimal.
    /// </summary>
    public class Encriptador
    {
        public string GetMD5HashFromFile(string fileName)
        {
            // Opens the file read-only; a missing file throws FileNotFoundException to the caller.
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" pads each byte to two lowercase digits, so 0x0A becomes "0a" and a 16-byte
                // MD5 gives 32 characters.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }


        public string GetSHA1HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] retVal = sha1.ComputeHash(file);
            file.Close();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // A 20-byte SHA-1 digest gives 40 hex characters.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Returns 32 lowercase hex characters; each byte is padded so leading zeros are kept.
/// </summary>
public class HashUtils {

    /// <summary> 
    /// Return a specified MD5 Hashed value. 
    /// </summary>
    /// <returns>MD5 hashed value.</returns>
    /// <param name="strToEncrypt">A String to an Encrypted.</param>
    public static string GetMd5(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = "";
        
        for (int i = 0; i<hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0'); 
        }

        return hashString.PadLeft(32, '0');
    }
}

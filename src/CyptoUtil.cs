/*
 * Encrypts and decrypts strings with AES-CBC and computes keyed HMAC-SHA256 digests, all using a
 * key and IV held in static fields. Init loads both values from a DES-encrypted text asset, so it
 * must run before any public wrapper is called.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using System.IO;
using UnityEngine;

public class CyptoUtil
{
    private static string aesKey = "";
    private static string aesIv = "";

    public static string AESEncrypt(string data) => AESEncrypt(data, aesKey, aesIv);
    
    /// <summary>
    /// Expects Base64 text such as AESEncrypt produces; invalid Base64 throws FormatException.
    /// </summary>
    public static string AESDecrypt(string data) => AESDecrypt(Convert.FromBase64String(data), aesKey, aesIv);
    
    public static string SHA256(string data) => SHA256(data, aesKey);

    /// <summary>
    /// The decrypted text is split on commas: the first part becomes the AES key and the second the
    /// IV; text without a comma throws IndexOutOfRangeException.
    /// </summary>
    public static void Init()
    {
        var r = GetString().Split(',');
        aesKey = r[0];
        aesIv = r[1];
    }

    /// <summary>
    /// Key and IV are used as their UTF-8 bytes, so they must encode to 16, 24 or 32 bytes and to
    /// 16 bytes respectively, or Aes throws; the output is Base64.
    /// </summary>
    private static string AESEncrypt(string data, string key, string iv)
    {
        byte[] ak = UTF8Encoding.UTF8.GetBytes(key);
        byte[] vk = UTF8Encoding.UTF8.GetBytes(iv);
        byte[] enArray = UTF8Encoding.UTF8.GetBytes(data);
        using var aes = Aes.Create();
        aes.Key = ak;
        aes.IV = vk;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        ICryptoTransform cTransform = aes.CreateEncryptor();
        return Convert.ToBase64String(cTransform.TransformFinalBlock(enArray, 0, enArray.Length));
    }

    private static string AESDecrypt(byte[] dataBytes, string key, string iv)
    {
        byte[] ak = UTF8Encoding.UTF8.GetBytes(key);
        byte[] vk = UTF8Encoding.UTF8.GetBytes(iv);
        using var aes = Aes.Create();
        aes.Key = ak;
        aes.IV = vk;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        ICryptoTransform cTransform = aes.CreateDecryptor();
        byte[] origin = cTransform.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
        return UTF8Encoding.UTF8.GetString(origin);
    }

    /// <summary>
    /// Computes HMAC-SHA256 keyed by the AES key and returns it as 64 lowercase hex characters,
    /// with BitConverter's dashes removed.
    /// </summary>
    private static string SHA256(string data, string key)
    {
        UTF8Encoding encoder = new UTF8Encoding();
        using (var sha256 = new HMACSHA256(encoder.GetBytes(key)))
        {
            return BitConverter.ToString(sha256.ComputeHash(encoder.GetBytes(data))).Replace("-", "").ToLower();
        }
    }

    private static string GetString()
    {
        using (DESCryptoServiceProvider dES = new DESCryptoServiceProvider())
        {
            byte[] data = Resources.Load<TextAsset>("1ae6ca31f48ac09983eaead956dd941041638472cd40f32eb63f0375f2e3c3db").bytes;
            // Both the DES key and the IV are the first 8 characters of the cloud project id with
            // dashes removed, which gives the 8 bytes DES needs when those characters are ASCII.
            byte[] key = Encoding.UTF8.GetBytes(Application.cloudProjectId.Replace("-", "").Substring(0, 8));
            dES.Key = key;
            dES.IV = key;
            MemoryStream ms = new MemoryStream();
            // Writing the ciphertext through a decrypting CryptoStream fills ms with plaintext;
            // FlushFinalBlock removes the padding and must run before ms is read.
            using (CryptoStream cryptoStream2 = new CryptoStream(ms, dES.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cryptoStream2.Write(data, 0, data.Length);
                cryptoStream2.FlushFinalBlock();
                cryptoStream2.Close();
            }
            var result = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return result;
        }
    }

}

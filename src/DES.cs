/*
 * Encrypts and decrypts strings with DES in ECB mode, using Base64 for the ciphertext. Encryption
 * builds its key from the first eight characters of MerchantNo. Decryption takes a raw key instead
 * and does not use MerchantNo. Both methods catch every exception and hand back their input
 * unchanged.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// DES encrypting and decrypting util.
/// </summary>
public static class DES
{
    /// <summary>
    /// Encrypts and returns Base64 string.
    /// </summary>
    /// <param name="encryptString">String to be encrypted.</param>
    /// <returns>Encrypted Base64 String.</returns>
    public static string EncryptDES(string encryptString, string MerchantNo)
    {
        try
        {
            // DES needs an 8-byte key. A MerchantNo shorter than eight characters throws in
            // Substring, and non-ASCII characters give more than 8 UTF-8 bytes so the Key setter
            // throws; either way the plaintext is returned.
            byte[] rgbKey = Encoding.UTF8.GetBytes(MerchantNo.Substring(0,8));
            byte[] inputBytes = Encoding.UTF8.GetBytes(encryptString);

            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            dCSP.Key = rgbKey;
            // The padding stays at the PKCS7 default, so the output is padded to whole 8-byte
            // blocks. For example, 5 input bytes become 8 bytes, which is 12 Base64 characters.
            dCSP.Mode = CipherMode.ECB;
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, dCSP.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputBytes, 0, inputBytes.Length);
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
        catch
        {
            return encryptString;
        }
    }

    /// <summary>
    /// Decrypts Base64 String.
    /// </summary>
    /// <param name="decryptString">Base64 String to decrypt.</param>
    /// <returns>Decrypted String.</returns>
    public static string DecryptDES(string decryptString, byte[] Key, string MerchantNo)
    {
        try
        {
            // Key must be exactly 8 bytes here.
            byte[] rgbKey = Key;
            byte[] inputBytes = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            DCSP.Key = rgbKey;
            DCSP.Mode = CipherMode.ECB;
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(), CryptoStreamMode.Write);
            cStream.Write(inputBytes, 0, inputBytes.Length);
            cStream.FlushFinalBlock();
            // Invalid Base64 or a wrong key, which surfaces as a padding error, ends up in the
            // catch, and the Base64 input is returned as is.
            return Encoding.UTF8.GetString(mStream.ToArray());
        }
        catch
        {
            return decryptString;
        }
    }
   
}

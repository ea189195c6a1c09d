/*
 * Encrypts and decrypts bytes with one static Rijndael instance that uses CBC mode, PKCS7 padding,
 * 128-bit blocks and 256-bit keys. Open must run before Encrypt or Decrypt, and Close clears the
 * instance. Each call writes its key and IV into that shared instance, then streams the bytes
 * through a CryptoStream into memory.
 */
using System;
using System.IO;
using System.Security.Cryptography;

public class Chiper
{
    /// <summary>
    /// Shared by every call; Open sets it, and Close clears it and sets it to null.
    /// </summary>
    private static Rijndael SharedRijndaelAlg;
    public static void Open()
    {
        Chiper.SharedRijndaelAlg = Rijndael.Create();
        Chiper.SharedRijndaelAlg.Mode = CipherMode.CBC;
        Chiper.SharedRijndaelAlg.Padding = PaddingMode.PKCS7;
        Chiper.SharedRijndaelAlg.BlockSize = 128;
        Chiper.SharedRijndaelAlg.KeySize = 256;
    }
    public static void Close()
    {
        if (Chiper.SharedRijndaelAlg != null)
        {
            Chiper.SharedRijndaelAlg.Clear();
        }
        Chiper.SharedRijndaelAlg = null;
    }
    public static string Encrypt(byte[] k, byte[] v, byte[] bytes)
    {
        Chiper.SharedRijndaelAlg.Key = k;
        Chiper.SharedRijndaelAlg.IV = v;
        byte[] encrypt;
        using (MemoryStream stream = new MemoryStream())
        {
            using (CryptoStream stream2 = new CryptoStream(stream, Chiper.SharedRijndaelAlg.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // Leaving this using disposes the CryptoStream, which writes the final padded
                // block before ToArray runs; with PKCS7, 20 input bytes become 32 cipher bytes, or
                // 44 Base64 characters.
                stream2.Write(bytes, 0, bytes.Length);
            }
            encrypt = stream.ToArray();
        }
        return Convert.ToBase64String(encrypt);
    }
    public static byte[] Decrypt(byte[] k, byte[] v, string base64)
    {
        Chiper.SharedRijndaelAlg.Key = k;
        Chiper.SharedRijndaelAlg.IV = v;
        // The Base64 decoding sits outside the try, so malformed text throws here instead of
        // returning null.
        byte[] decrypt = Convert.FromBase64String(base64);
        byte[] bytes = null;
        try
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (CryptoStream stream2 = new CryptoStream(stream, Chiper.SharedRijndaelAlg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    stream2.Write(decrypt, 0, decrypt.Length);
                }
                bytes = stream.ToArray();
            }
        }
        catch (CryptographicException)
        {
            // A wrong key, wrong IV or bad padding lands here; every failure in the try returns
            // null.
            bytes = null;
        }
        catch (Exception)
        {
            bytes = null;
        }
        return bytes;
    }
}

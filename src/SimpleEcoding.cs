/*
 * String transforms that XOR the UTF-8 bytes with a repeating key and wrap the result in Base64.
 * XOR undoes itself, so one private helper serves both directions. Encode and Decode use the
 * process-wide random Key, while Encrypt and Decrypt take a key from the caller.
 */
using UnityEngine;
using System.Text;
using System;

public class SimpleEcoding
{
    /// <summary>
    /// A new random 16-byte key is made each time the type is initialised, so text from Encode
    /// decodes back only within the same run.
    /// </summary>
    public static byte[] Key = Guid.NewGuid().ToByteArray();

    public static string Encode(string value)
    {
        return Convert.ToBase64String(Encode(Encoding.UTF8.GetBytes(value), Key));
    }

    public static string Decode(string value)
    {
        return Encoding.UTF8.GetString(Encode(Convert.FromBase64String(value), Key));
    }

    public static string Encrypt(string value, string key)
    {
        return Convert.ToBase64String(Encode(Encoding.UTF8.GetBytes(value), Encoding.UTF8.GetBytes(key)));
    }

    public static string Decrypt(string value, string key)
    {
        return Encoding.UTF8.GetString(Encode(Convert.FromBase64String(value), Encoding.UTF8.GetBytes(key)));
    }

    /// <summary>
    /// Modifies bytes in place and returns the same array. The key index wraps, so a 3-byte key
    /// over 5 bytes uses positions 0, 1, 2, 0, 1. An empty key throws for non-empty input.
    /// </summary>
    private static byte[] Encode(byte[] bytes, byte[] key)
    {
        int i = 0;
        for (int j = 0; j < bytes.Length; j++)
        {
            bytes[j] ^= key[i];
            if (++i == key.Length)
            {
                i = 0;
            }
        }
        return bytes;
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class HashUtility
{
    /// <summary>
    /// Returns the SHA-256 of the input's UTF-8 bytes as 64 lowercase hex characters with no
    /// separators.
    /// </summary>
    public static string GenerateHash(string input)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            // Convert the input string to bytes
            byte[] bytes = Encoding.UTF8.GetBytes(input);

            // Compute the hash
            byte[] hashBytes = sha256.ComputeHash(bytes);

            // Convert the hash bytes to a lowercase hex string (no hyphens)
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
        }
    }
}

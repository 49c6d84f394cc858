/*
 * Hashes passwords with PBKDF2-SHA256 and checks them against stored strings of the form
 * base64(hash):base64(salt). Generate and Validate must use the same iteration count, because it
 * is not stored.
 */
using System.Security.Cryptography;

namespace Lorvomex.Detal.Server.Auth.Utilty;

public static class HashPassword
{
    private const int saltSize = 16;
    private const int keySize = 32;
    private const int iterations = 100000;
    private const char segmentSeparator = ':';


    private static readonly HashAlgorithmName algorithm = HashAlgorithmName.SHA256;

    public static string Generate(string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(saltSize);

        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, algorithm, keySize);

        // A 32-byte key and a 16-byte salt give 44 and 24 base64 characters, 69 in all with the
        // colon. Base64 never contains ':', so the split in Validate is unambiguous.
        return string.Join(segmentSeparator, Convert.ToBase64String(hash), Convert.ToBase64String(salt));
    }

    public static bool Validate(string password, string hash)
    {
        string[] segments =
            hash.Split(segmentSeparator);

        byte[] hashBytes = Convert.FromBase64String(segments[0]);
        byte[] salt = Convert.FromBase64String(segments[1]);

        byte[] passwordHash = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, algorithm, hashBytes.Length);

        return hashBytes.SequenceEqual(passwordHash);
    }
}

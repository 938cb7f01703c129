// Stand-in for Nancy 1.x written for this project: only the members it calls. The HMAC key used to sign the auth cookie.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Nancy.Cryptography;

public class CryptographyConfiguration
{
    static readonly Lazy<CryptographyConfiguration> DefaultInstance = new(() =>
    {
        var key = new byte[32];
        using (var random = RandomNumberGenerator.Create()) random.GetBytes(key);
        return new CryptographyConfiguration(key);
    });

    readonly byte[] _hmacKey;

    CryptographyConfiguration(byte[] hmacKey) => _hmacKey = hmacKey;

    // A random key made once per process.
    public static CryptographyConfiguration Default => DefaultInstance.Value;

    internal string Sign(string text)
    {
        using var hmac = new HMACSHA256(_hmacKey);
        return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }
}

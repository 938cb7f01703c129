/*
 * Declares a contract exposing a Nancy cryptography configuration, with a separate initialization
 * step.
 */
using Nancy.Authentication.Forms;
using Nancy.Cryptography;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public interface ICryptoConfig
    {
        void Initialize();
        CryptographyConfiguration Config { get; }
    }
}

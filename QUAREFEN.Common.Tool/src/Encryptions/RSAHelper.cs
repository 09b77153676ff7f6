using System.Security.Cryptography;
using System.Text;

namespace QUAREFEN.Common.Tool.Encryptions
{
    /// <summary>
    /// Encrypts text with the web platform's RSA public key (X.509 SubjectPublicKeyInfo, Base64;
    /// PKCS#1 v1.5 padding), so a password never leaves the machine in plain text.
    /// </summary>
    public static class RSAHelper
    {
        public const string DefaultPublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAs39suOEQlfgc0/t9cJ5jr3g07i9hqVIuVjsDi95iYSqTLQgwWwxkvnZgHlvydm+1UKohq6DHySlE6L8sGcL/zKryFSWDk57M55ywxqOItDvk9mwMvWRkhq433A80n2LwdSUqAXxAULGd42Euv/QRmAcUPki8lk4eCCfh1cIMpPSNpmyXda1JlTjMXWtVpDphnFun0CFR1lmO8Ldg1F6R1mcK/7M4YQYasNbdU8qQVlmHc5T+BYXMK4odqbdtumbRYsIk3fnv3UKFtDOhKLktU9/AwriJ1eGrlgpjefJgHazyaBMYU0MAhhGyz1j+pb/LaYEzZ/z7nGcewE02eohEdwIDAQAB";

        public static string EncryptContent(string content, string publicKey)
        {
            using RSA rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            byte[] cipher = rsa.Encrypt(Encoding.UTF8.GetBytes(content ?? ""), RSAEncryptionPadding.Pkcs1);
            return Convert.ToBase64String(cipher);
        }
    }
}

/*
 * What the app uses to talk to the club statistics server: a pass-phrase cipher for the token it
 * keeps in the settings (StringCipher: PBKDF2 key, AES, salt and IV stored with the text), the
 * AES encryption of each request's JSON (AesOperation, keyed like the provider's other secrets)
 * and a multipart form POST that returns the server's answer, or null when there is none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace ObreFen.Common
{
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            using var aes = CreateAes(passPhrase, salt);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
        }

        /// <summary>The text, or null when the cipher text was not made with this pass phrase.</summary>
        public static string TryDecrypt(string cipherText, string passPhrase)
        {
            try
            {
                var bytes = Convert.FromBase64String(cipherText);
                using var aes = CreateAes(passPhrase, bytes.Take(SaltSize).ToArray());
                var iv = bytes.Skip(SaltSize).Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.Skip(SaltSize + 16).ToArray(), iv));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(passPhrase ?? "", salt, Iterations, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }

    public static class AesOperation
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("YOUR_STATISTIC_AES_KEY"));

        /// <summary>Base64 of the IV followed by the AES-CBC cipher of the text.</summary>
        public static string EncryptString(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }
    }

    public static class FormUpload
    {
        public static string MultipartFormDataPostString(string url, string userAgent, Dictionary<string, object> postParameters)
        {
            try
            {
                using var client = new HttpClient();
                if (!string.IsNullOrEmpty(userAgent))
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
                }

                using var content = new MultipartFormDataContent();
                foreach (var parameter in postParameters)
                {
                    content.Add(parameter.Value is byte[] data ? new ByteArrayContent(data) : new StringContent(parameter.Value?.ToString() ?? ""), parameter.Key);
                }

                using var response = client.PostAsync(url, content).GetAwaiter().GetResult();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

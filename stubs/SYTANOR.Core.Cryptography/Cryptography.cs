// Stand-in for the maker's SYTANOR.Core.Cryptography library, which can't be had: only the members the
// launcher calls. Credentials are kept in a JSON file under the user's application data folder, where
// Windows keeps them in its credential store; the device key is a hash of this machine's identity.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SYTANOR.Core.Cryptography
{
    public class Credential
    {
        public string UserName { get; set; }
        public string Secret { get; set; }
    }

    public static class CredentialManager
    {
        private static string StoreFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYTANOR", "credentials.json");

        private static Dictionary<string, Credential> ReadAll()
        {
            return File.Exists(StoreFile) ? JsonConvert.DeserializeObject<Dictionary<string, Credential>>(File.ReadAllText(StoreFile)) : new Dictionary<string, Credential>();
        }

        public static Credential ReadCredential(string name)
        {
            return ReadAll().TryGetValue(name, out var credential) ? credential : null;
        }

        public static void WriteCredential(string name, string userName, string secret)
        {
            var all = ReadAll();
            all[name] = new Credential { UserName = userName, Secret = secret };
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(all));
        }
    }

    public static class DeviceKeyGenerator
    {
        public static string GetDeviceKey()
        {
            using (var sha = SHA256.Create())
            {
                var identity = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion}";
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(identity))).Replace("-", "");
            }
        }
    }
}

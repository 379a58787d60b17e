/*
 * Holds Citrix connection settings and a user credential read from the credential store.
 * LoadSettings first tries the entry keyed by server base address plus "_" plus client name, then
 * the bare base address, splits the stored user name into user and domain, and copies folders and
 * client name from the LauncherConfig. When no domain results, a default is applied and written
 * back through SaveSettings under the client-specific key. ValidCredentials then reports whether
 * user name, password and client name are present.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using SYTANOR.Core.Cryptography;

namespace SYTANOR.Hosted.Client
{
    public class CitrixConfig
    {
        public String username;
        public String password;
        public String domain;
        public String localAppFolder;
        public String citrixAppFolder;
        public String authName;
        public String storeName;
        public String authServiceID;
        public String protocolServiceID;
        public String discoveryURL;
        public String authEndPoints;
        public String endPoints;
        public String authURL;
        public String citrixAGBasicURL;
        public String resURL;
        public String receiverVersion;

        private string _clientName;
        /// <summary>
        /// The getter falls back to the local host name when nothing is stored, and the setter
        /// ignores null or empty input, so an earlier value survives.
        /// </summary>
        public String clientName
        {
            get
            {
                return (string.IsNullOrEmpty(_clientName)) ? Dns.GetHostName() : _clientName;
            }
            set
            {
                if(!string.IsNullOrEmpty(value))
                {
                    _clientName = value;
                }
            }
        }

        private String _internalServer;
        public String internalServer
        {
            get
            {
                return _internalServer;
            }
            set
            {
                _internalServer = cleanServerAddress(value);
            }
        }

        private string cleanServerAddress(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            s = s.Replace("https://", "").Replace("http://", "");
            if(s.Length > 0 && s[s.Length - 1] == '/')
            {
                s = s.Remove(s.Length - 1);
            }
            return s;
        }

        public Boolean LoadSettings(LauncherConfig config)
        {
            var creds = CredentialManager.ReadCredential(Program.CitrixServerBaseAddress + "_" + config.ClientName) ?? CredentialManager.ReadCredential(Program.CitrixServerBaseAddress);

            if (creds == null) return false;

            // Splits on '@' and drops empty pieces: "user@corp" gives user and domain, "user"
            // gives only user, and any other count leaves both fields untouched.
            var credSet = creds.UserName.Split('@')?.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (credSet.Length == 1) //Just a username
            {
                username = credSet[0];
            }
            else if (credSet.Length == 2)
            {
                username = credSet[0];
                domain = credSet[1];
            }
            password = creds.Secret;
            localAppFolder = config.LocalAppFolder(null);
            citrixAppFolder = config.CitrixAppFolder;
            clientName = config.ClientName;
            // Persisting the default domain means a later load finds a full "user@domain" entry
            // under the client-specific key.
            if(String.IsNullOrEmpty(domain))
            {
                domain = Program.RDPDefaultDomain;
                SaveSettings();
            }
            return true;
        }

        public Boolean SaveSettings()
        {
            try
            {
                // The key and "username@domain" format match the first entry LoadSettings tries.
                CredentialManager.WriteCredential(Program.CitrixServerBaseAddress + "_" + clientName, username + "@" + domain, password);
                return true;
            }
            catch (Exception e)
            {
                // Failures are only printed and reported as false, never rethrown.
                Console.WriteLine(e.Message);
                return false;
            }
        }

        public Boolean ValidCredentials
        {
            get
            {
                // Domain is not required here.
                return (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password) && !String.IsNullOrEmpty(clientName));
            }
        }
    }
}

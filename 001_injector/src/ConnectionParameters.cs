using System.Security.Principal;

namespace injector
{
    public class ConnectionParameters
    {
        /// <summary>
        /// Starts as a connected mailbox (not public folder) with no credentials, impersonation off
        /// and every string null.
        /// </summary>
        public ConnectionParameters()
        {
            this.domain = this.username = this.mbUsername = this.password = this.sourceName = this.dbVersion = null;
            this.bUseDefaultCredentials = this.bUseImpersonation = false;
            this.guid = null;
            this.IsConnected = true;
            this.IsPublicFolder = false;
            IsOriginal = false;
            KeepDomainInUsername = false;
        }

        /// <summary>
        /// A non-empty smtp turns on impersonation and becomes sourceName; null or empty leaves
        /// impersonation off and sourceName unset.
        /// </summary>
        public ConnectionParameters(string domain, string username, string password, string smtp, bool bDefaultCredential = false, bool keepDomainInUsername = false)
        {
            this.domain = domain;
            this.username = username;
            this.password = password;
            if (!string.IsNullOrEmpty(smtp))
            {
                this.bUseImpersonation = true;
                this.sourceName = smtp;
            }
            else this.bUseImpersonation = false;
            this.bUseDefaultCredentials = bDefaultCredential;
            KeepDomainInUsername = keepDomainInUsername;
        }

        public bool IsConnected { get; set; }
        public bool IsPublicFolder { get; set; }
        public bool IsOriginal { get; set; }
        public string guid { get; set; }
        public string dbVersion { get; set; }
        public string domain { get; set; }
        public string username { get; set; }
        public string mbUsername { get; set; }
        public string password { get; set; }
        public string sourceName { get; set; }
        public bool bUseDefaultCredentials { get; set; }
        public bool bUseImpersonation { get; set; }
        public bool KeepDomainInUsername { get; set; }
    }
}

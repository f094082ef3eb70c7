/*
 * Creates Exchange mailboxes and lists Exchange servers by running Exchange cmdlets in a remote
 * PowerShell runspace reached over WS-Management. Each public method of MailboxCreator builds its
 * own connection from a server address, a user name and a plain-text password, which it copies
 * into a SecureString for a PSCredential; no state is shared between calls. The two create methods
 * build the same New-Mailbox command and differ in transport: by name uses HTTP with Kerberos, by
 * IP uses HTTPS with Basic authentication and skips the certificate CA and name checks.
 * MailboxParameters carries the values that become New-Mailbox parameters, and the create methods
 * report the outcome on the console instead of returning it.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;

namespace injector.eswrapper
{
    /// <summary>
    /// these parameters are gonna be given to Powershell cmdletr by the webservice
    /// </summary>
    public class MailboxParameters
    {
        /// <summary>
        /// Every reference property starts as null and SaveAsDefaultPassword as false, the same
        /// values the CLR defaults would give; callers fill in what they need before handing the
        /// object to a create method.
        /// </summary>
        public MailboxParameters()
        {
            this.OrganizationUnit = null;
            this.FirstName = null;
            this.LastName = null;
            this.Initials = null;
            this.Name = null;
            this.UserLogonName = null;
            this.UPNSuffix = null;
            this.UserLogonNameWin2000 = null;
            this.Password = null;
            this.SaveAsDefaultPassword = false;
            this.Alias = null;
            this.Database = null;
            this.ManagedFolderMailboxPolicy = null;
            this.ActiveSyncMailboxPolicy = null;
        }

        public string OrganizationUnit { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// UserLogonName is used twice by the create methods: as SamAccountName and as the part
        /// before '@' in the UserPrincipalName.
        /// </summary>
        public string UserLogonName { get; set; }
        public string UPNSuffix { get; set; }
        public string UserLogonNameWin2000 { get; set; }
        /// <summary>
        /// This is the new account's password passed to New-Mailbox, separate from the run-as
        /// credential used to connect.
        /// </summary>
        public System.Security.SecureString Password { get; set; }
        /// <summary>
        /// Inverted into ResetPasswordOnNextLogon, so the default false makes the new user change
        /// the password at first logon.
        /// </summary>
        public bool SaveAsDefaultPassword { get; set; }
        public string Alias { get; set; }
        public string Database { get; set; }
        public string ManagedFolderMailboxPolicy { get; set; }
        public string ActiveSyncMailboxPolicy { get; set; }
    }

    class MailboxCreator
    {
        /// <summary>
        /// Configuration name of the Exchange endpoint on the remote server; every
        /// WSManConnectionInfo built here uses it as the shell URI.
        /// </summary>
        private const string SHELL_URI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        public MailboxCreator() { }


        public void CreateMailboxByName(string runasUsername, string runasPassword, string serverName, MailboxParameters newMailbox)
        {
            Uri ConnectionUri = new Uri(string.Format("http://{0}/POWERSHELL", serverName));

            // Create the password
            SecureString password = new SecureString();
            // A null runasPassword makes ToCharArray throw NullReferenceException before any
            // connection is attempted.
            foreach (char c in runasPassword.ToCharArray())
                password.AppendChar(c);

            // Create the credential
            PSCredential credentials = new PSCredential(runasUsername, password);
            RunspaceConfiguration config = RunspaceConfiguration.Create();

            WSManConnectionInfo connection = new WSManConnectionInfo(ConnectionUri, SHELL_URI, credentials);
            connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

            Runspace Remote_runspace = RunspaceFactory.CreateRunspace(connection);

            var cmd = new Command("New-Mailbox");
            // The display name is FirstName, a space and LastName; a null part concatenates as
            // empty, so a missing LastName leaves a trailing space.
            cmd.Parameters.Add("Name", newMailbox.FirstName + " " + newMailbox.LastName);
            cmd.Parameters.Add("Alias", newMailbox.Alias);
            cmd.Parameters.Add("UserPrincipalName", newMailbox.UserLogonName + "@" + newMailbox.UPNSuffix);
            cmd.Parameters.Add("SamAccountName", newMailbox.UserLogonName);
            cmd.Parameters.Add("FirstName", newMailbox.FirstName);
            cmd.Parameters.Add("LastName", newMailbox.LastName);
            cmd.Parameters.Add("Initials", newMailbox.Initials);
            cmd.Parameters.Add("Password", newMailbox.Password);
            cmd.Parameters.Add("ResetPasswordOnNextLogon", (!newMailbox.SaveAsDefaultPassword));
            cmd.Parameters.Add("OrganizationalUnit", newMailbox.OrganizationUnit);
            cmd.Parameters.Add("Database", newMailbox.Database);
            cmd.Parameters.Add("ManagedFolderMailboxPolicy", newMailbox.ManagedFolderMailboxPolicy);
            cmd.Parameters.Add("ActiveSyncMailboxPolicy", newMailbox.ActiveSyncMailboxPolicy);

            Collection<PSObject> results;
            // The using disposes the runspace when the block ends, also when Open or Invoke
            // throws, so results is read only after a successful Invoke.
            using (Remote_runspace)
            {
                Remote_runspace.Open();
                Pipeline pipeline = Remote_runspace.CreatePipeline();
                pipeline.Commands.Add(cmd);

                results = pipeline.Invoke();
            }
            // Success is judged only by whether New-Mailbox emitted at least one object; the error
            // stream is not inspected here, unlike in GetExchangeServers.
            if (results.Count > 0)
            {
                System.Console.WriteLine("SUCCESS");
            }
            else
            {
                System.Console.WriteLine("FAIL");
            }
        }

        public void CreateMailboxByIP(string runasUsername, string runasPassword, string serverIP, MailboxParameters newMailbox)
        {
            Uri ConnectionUri = new Uri(string.Format("https://{0}/POWERSHELL", serverIP));

            // Create the password
            SecureString password = new SecureString();
            foreach (char c in runasPassword.ToCharArray())
                password.AppendChar(c);

            // Create the credential
            PSCredential credentials = new PSCredential(runasUsername, password);

            RunspaceConfiguration config = RunspaceConfiguration.Create();

            WSManConnectionInfo connection = new WSManConnectionInfo(ConnectionUri, SHELL_URI, credentials);

            connection.AuthenticationMechanism = AuthenticationMechanism.Basic;
            connection.SkipCACheck = true;
            connection.SkipCNCheck = true;

            Runspace Remote_runspace = RunspaceFactory.CreateRunspace(connection);

            var cmd = new Command("New-Mailbox");
            cmd.Parameters.Add("Name", newMailbox.FirstName + " " + newMailbox.LastName);
            cmd.Parameters.Add("Alias", newMailbox.Alias);
            cmd.Parameters.Add("UserPrincipalName", newMailbox.UserLogonName + "@" + newMailbox.UPNSuffix);
            cmd.Parameters.Add("SamAccountName", newMailbox.UserLogonName);
            cmd.Parameters.Add("FirstName", newMailbox.FirstName);
            cmd.Parameters.Add("LastName", newMailbox.LastName);
            cmd.Parameters.Add("Initials", newMailbox.Initials);
            cmd.Parameters.Add("Password", newMailbox.Password);
            cmd.Parameters.Add("ResetPasswordOnNextLogon", (!newMailbox.SaveAsDefaultPassword));
            cmd.Parameters.Add("OrganizationalUnit", newMailbox.OrganizationUnit);
            cmd.Parameters.Add("Database", newMailbox.Database);
            cmd.Parameters.Add("ManagedFolderMailboxPolicy", newMailbox.ManagedFolderMailboxPolicy);
            cmd.Parameters.Add("ActiveSyncMailboxPolicy", newMailbox.ActiveSyncMailboxPolicy);

            Collection<PSObject> results;
            using (Remote_runspace)
            {
                Remote_runspace.Open();
                Pipeline pipeline = Remote_runspace.CreatePipeline();
                pipeline.Commands.Add(cmd);

                results = pipeline.Invoke();
            }
            if (results.Count > 0)
            {
                System.Console.WriteLine("SUCCESS");
            }
            else
            {
                System.Console.WriteLine("FAIL");
            }
        }



        /// <summary>
        /// Returns through servers the Name of every object Get-ExchangeServer emits, or null when
        /// the command wrote anything to its error stream. With no objects returned, servers
        /// becomes a one-element array holding null, not an empty array.
        /// </summary>
        public void GetExchangeServers(string serverName, string userName, string password, out string[] servers)
        {

            Uri ConnectionUri = new Uri(string.Format("http://{0}/POWERSHELL", serverName));
            String[] result = null;

            System.Security.SecureString tempsecstr = new System.Security.SecureString();
            foreach (char c in password.ToCharArray())
            {
                tempsecstr.AppendChar(c);
            }
            PSCredential credentials = new PSCredential(userName, tempsecstr);
            RunspaceConfiguration config = RunspaceConfiguration.Create();

            WSManConnectionInfo connection = new WSManConnectionInfo(ConnectionUri, SHELL_URI, credentials);
            connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
           

            using (Runspace Remote_runspace = RunspaceFactory.CreateRunspace(connection))
            using (PowerShell shell = PowerShell.Create())
            {

                Remote_runspace.Open();
                // Assigning the opened remote runspace makes Invoke run Get-ExchangeServer on the
                // Exchange server rather than in a local runspace.
                shell.Runspace = Remote_runspace;
                shell.AddCommand("Get-ExchangeServer");
                Collection<PSObject> results = shell.Invoke();

                // Any error record fails the whole call: servers is set to null and objects
                // already returned are dropped.
                if (shell.Streams.Error.Count > 0)
                {
                    Remote_runspace.Close();
                    servers = null;
                    return;
                }

                // The array grows by one slot per name after the first, copying the old contents
                // each time. Slot 0 is reused while it is null or empty, so names null, "EX1",
                // "EX2" in that order give {"EX1", "EX2"}.
                result = new string[1];
                foreach (PSObject obj in results)
                {
                    if (result[0] == null || result[0].Length == 0)
                    {
                        // The as-cast gives null when Name is not a string, which leaves slot 0
                        // free for the next server.
                        result[0] = obj.Members["Name"].Value as string;

                    }
                    else
                    {
                        string[] temp = new string[result.Length+1];
                        result.CopyTo(temp, 0);
                        temp[result.Length] = obj.Members["Name"].Value as string;
                        result = temp;
                    }
                }
                Remote_runspace.Close();
            }
            servers = result;
        }

        
    }
}

/*
 * Runs connection diagnostics for a mailbox source in two modes. GetDiagnostics checks the domain
 * controller, Active Directory (unless the GUID is the public folder placeholder), ping, HTTPS
 * port and the mailbox connection, recording each outcome in a DiagnosticsInfo. GetString then
 * renders those outcomes as localizable tokens, stopping at the first failed check.
 * GetDiagnosticsForExpert instead chains the HardCheck methods, each of which turns any failure
 * into an EswException whose message becomes the single returned error. Both paths share
 * PingServer and Check443Port, and both end by calling ESWrapper.Connect.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;

namespace injector.eswrapper
{
    /// <summary>
    /// Provides diagnostics methods for ESW
    /// </summary>
    internal static class Diagnostics
    {
        /// <summary>
        /// Placeholder GUID which is used to identify the Public Folder mode
        /// </summary>
        public static string PF_GUID = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        static RemoteCertificateValidationCallback backupCertValidation;

        /// <summary>
        /// Gets basic diagnostics about the Source mailbox and other system settings
        /// </summary>
        /// <returns>A collection of localizable message strings</returns>
        public static List<string> GetDiagnostics(ConnectionParameters pars, ESWrapper mailbox)
        {
            // Records each check's outcome as the checks run; any flag not set when an exception
            // stops the sequence keeps its default, which GetString reads as the failing step.
            DiagnosticsInfo di = new DiagnosticsInfo(pars);
            try
            {
                Logger.WriteLine("*Getting Diagnostics*");
                Logger.WriteLine("GUID: " + pars.guid);
                // The Guid constructor throws FormatException for a malformed string, so a bad
                // GUID lands in the general catch before any network check runs.
                Guid g1 = new Guid(pars.guid);
                Logger.WriteLine("**Looking for domain controller");
                //-----find domain controller------------
                DirectoryContext dc = new DirectoryContext(DirectoryContextType.Domain);

                // With a Domain context and no name, GetDomain resolves the current user's domain
                // and throws if that domain cannot be contacted, which also ends the sequence
                // here.
                Domain d = Domain.GetDomain(dc);
                DomainController dc1 = d.FindDomainController();
                if (dc1 != null)
                {
                    di.sDomainController = dc1.Name;
                }
                
                // Public folder mode has no per-mailbox AD object, so both the AD connection and
                // the AD mailbox lookup are skipped.
                if (pars.guid != PF_GUID)
                {
                    Logger.WriteLine("**Looking for AD");
                    //------------------
                    string sADE = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
                    Logger.WriteLine("aDE: " + sADE);
                    // Set only after the naming-context lookup returns; a throw above leaves it
                    // false, which GetString reports as the AD failure.
                    di.bADConnected = true;

                    //------------------
                    Logger.WriteLine("**Looking for Mailbox in AD");
                    // FindmailboxInAD either returns true or throws, so reaching the next line
                    // means the mailbox object exists.
                    di.bADMailboxFound = FindmailboxInAD(sADE, pars.guid);
                    Logger.WriteLine("username: " + pars.username);
                    Logger.WriteLine("address: " + pars.sourceName);
                    Logger.WriteLine("domain: " + pars.domain);
                }

                Logger.WriteLine("**Pinging server");
                //------------------
                di.bServerPinged = PingServer(pars.domain);

                Logger.WriteLine("**Pinging 443 port");
                //------------------
                di.bServerPingedWithPort = Check443Port(pars.domain);

                Logger.WriteLine("**Trying to connect to Mailbox");
                //------------------
                if (mailbox.Connect(pars) == null)
                {
                    throw new EswException("@@##RUnableToConnectToMailboxText@@");
                }
                di.bMailboxMatched = true;
            }
            catch (EswADException adEX)
            {
                // An AD exception also clears the AD flag, so the rendered report fails at the AD
                // connection line.
                di.bADConnected = false;
                di.errMessage = adEX.Message;
                Logger.WriteError(adEX);
            }
            catch (EswException esEx)
            {
                di.errMessage = esEx.Message;  
                Logger.WriteError(esEx);
            }
            catch (Exception ex)
            {
                di.errMessage = ex.Message;
                Logger.WriteError(ex);
            }

            return GetString(di);
        }

        /// <summary>
        /// Gets all possible diagnostics on ES mailbox
        /// </summary>
        /// <returns>Null or error string</returns>
        public static string GetDiagnosticsForExpert(ConnectionParameters CP, ESWrapper mailbox)
        {
            Logger.WriteLine("*Getting Diagnostics for Expert mode*");
            Logger.WriteLine("username: " + CP.username);
            Logger.WriteLine("address: " + CP.sourceName);
            Logger.WriteLine("domain: " + CP.domain);
            try
            {
                HardCheckDomainName(CP.domain);
                HardCheckPingServer(CP.domain);
                HardCheck443Port(CP.domain);
                HardCheckImpersonationAndConnection(CP, mailbox);
            }
            catch (EswException esEx)
            {
                return esEx.Message;
            }
            return null;
        }

        /// <summary>
        /// Appends one token per check in the order GetDiagnostics ran them and throws a bare
        /// Exception at the first failed flag, so the list stops at the failing step. For example,
        /// with AD and ping passing but port 443 failing, the list ends with the PortResponding/No
        /// token and then any error text.
        /// </summary>
        private static List<string> GetString(DiagnosticsInfo di)
        {
            List<string> diagBuilder = new List<string>();

            try
            {
                diagBuilder.Add(string.Format("@@ESDiagnostics/CurrentUserText|{0}@@", di.sCurrentUser));
                // The user line is always added; the GUID and AD lines appear only outside public
                // folder mode.
                if (di.sMailboxGUID != PF_GUID)
                {
                    diagBuilder.Add(string.Format("@@ESDiagnostics/MailboxGUIDText|{0}@@", di.sMailboxGUID));
                }
                
                if (di.sMailboxGUID != PF_GUID)
                {
                    if (di.bADConnected)
                    {
                        diagBuilder.Add("@@ESDiagnostics/ADConnectionText@@@@ESDiagnostics/OkMsg@@");
                    }
                    else
                    {
                        diagBuilder.Add("@@ESDiagnostics/ADConnectionText@@@@##RESDiagnostics/FailText@@");
                        throw new Exception();
                    }
                }
                
                
                // The domain controller line never stops the report; a missing controller only
                // shows as unavailable.
                if (string.IsNullOrEmpty(di.sDomainController))
                {
                    diagBuilder.Add("@@ESDiagnostics/DomainControllerFoundInADText@@@@##RESDiagnostics/UnavailableText@@");
                }
                else
                {
                    diagBuilder.Add(string.Format("@@ESDiagnostics/DomainControllerFoundInADParamText|{0}@@",
                        di.sDomainController ));
                }

                if (di.sMailboxGUID != PF_GUID)
                {
                    if (di.bADMailboxFound)
                    {
                        diagBuilder.Add("@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@");
                    }
                    else
                    {
                        diagBuilder.Add("@@ESDiagnostics/MailboxFoundInADText@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }

                    diagBuilder.Add(string.Format("@@ESDiagnostics/HostText|{0}@@",di.sHost));
                    diagBuilder.Add(string.Format("@@ESDiagnostics/MailboxUsernameText|{0}@@",di.sMbUsername));
                    diagBuilder.Add(string.Format("@@ESDiagnostics/MailboxSMTPText|{0}@@",di.SMTP));
                }
                else
                {
                    // In public folder mode only the host is shown, without the mailbox user name
                    // and SMTP address.
                    diagBuilder.Add(string.Format("@@ESDiagnostics/HostText|{0}@@", di.sHost));
                }
                
                if (di.bServerPinged)
                {
                    diagBuilder.Add("@@ESDiagnostics/PingServer@@@@ESDiagnostics/SuccessText@@");
                }
                else
                {
                    diagBuilder.Add("@@ESDiagnostics/PingServer@@@@##RESDiagnostics/FailText@@");
                    throw new Exception();
                }

                if (di.bServerPingedWithPort)
                {
                    diagBuilder.Add("@@ESDiagnostics/PortResponding@@@@ESDiagnostics/YesMsg@@");
                }
                else
                {
                    diagBuilder.Add("@@ESDiagnostics/PortResponding@@@@##RESDiagnostics/NoMsg@@");
                    throw new Exception();
                }

                if (di.bMailboxMatched)
                {
                    diagBuilder.Add("@@ESDiagnostics/MailboxFoundInES@@@@ESDiagnostics/YesMsg@@");
                }
                else
                {
                    diagBuilder.Add("@@ESDiagnostics/MailboxFoundInES@@@@##RESDiagnostics/NoMsg@@");
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // A check that failed without an exception, such as a ping that timed out, leaves
                // no error text to add.
                if (di.errMessage == null)
                {
                    return diagBuilder;
                }
                // Text starting with "@" is already a token, so it is appended after the generic
                // error token; plain text is passed as the parameter of a parameterised token
                // instead.
                if (!di.errMessage.StartsWith("@"))
                {
                    diagBuilder.Add(string.Format("@@##RESDiagnostics/ErrorMessageParamText|{0}@@",
                        GetErrorMessage(di.errMessage)));
                }
                else
                {
                    diagBuilder.Add("@@##RESDiagnostics/ErrorMessageText@@"+GetErrorMessage(di.errMessage));
                }
            }

            return diagBuilder;
        }

        /// <summary>
        /// Shortens SOAP service errors and maps common HTTP failures to tokens. For
        /// "X.SoapException: Bad request at Microsoft.Y", indexA is the colon and indexZ is the
        /// start of "at Microsoft", giving ": Bad request " with the colon kept.
        /// </summary>
        private static string GetErrorMessage(string errMsg)
        {
            if (errMsg.Contains("System.Web.Services"))
            {
                int indexA = errMsg.IndexOf(':');
                if (indexA < 0) indexA = 0;
                int indexZ = errMsg.IndexOf("at Microsoft");
                // When "at Microsoft" is absent (IndexOf gives -1) or comes before the colon, the
                // text runs to the end of the message.
                if (indexZ < indexA) indexZ = errMsg.Length;
                int length = indexZ - indexA;
                return errMsg.Substring(indexA, length);
            }
            else
            {
                // The 401 test runs before the "/EWS" test, so a message containing both maps to
                // the login error.
                if (errMsg.Contains("401"))
                {
                    return "@@ESDiagnostics/LoginError@@";
                }

                if (errMsg.Contains("/EWS"))
                {
                    return "@@ESDiagnostics/EWSUnavailableError@@";
                }
                return errMsg;
            }
        }

        /// <summary>
        /// Returns false for an empty host or any reply status other than Success; exceptions from
        /// Ping.Send, such as an unresolvable name, are not caught here.
        /// </summary>
        public static bool PingServer(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            host = host.Trim();
            using (var pingSender = new Ping())
            {
                // Waits up to 10000 milliseconds for the echo reply.
                var reply = pingSender.Send(host, 10000);
                Logger.WriteLine("Pinging IP: " + host);
                if (reply.Status == IPStatus.Success)
                {
                    Logger.WriteLine("Pinged Successfully");
                    return true;
                }
                if (reply.Status == IPStatus.TimedOut)
                {
                    Logger.WriteLine("[WARNING] PingServer: TimeOut");
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Sends an HTTPS request to the host root with the process's default credentials and
        /// treats any answer from the server as proof that port 443 is reachable.
        /// </summary>
        public static bool Check443Port(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            HttpWebRequest httpReq = (HttpWebRequest)(WebRequest.Create("https://" + host));
            httpReq.Credentials = CredentialCache.DefaultCredentials;

            HttpWebResponse response;
            try
            {
                // GetResponse throws WebException for error status codes, so those are handled in
                // the catch; every successful path closes the response itself.
                response = (HttpWebResponse)httpReq.GetResponse();
            }
            catch (WebException webEx)
            {
                // A certificate trust failure or an HTTP error status still proves the port
                // answered, so it counts as reachable. All other web errors are thrown.
                if (webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    Logger.WriteLine("Connection to 443 succeeded, server certificate is not trusted");
                    return true;
                }
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    // Closing the error response releases its connection before returning.
                    webEx.Response.Close();
                    return true;
                }
                // Other failures, such as name resolution or connect errors, propagate to the
                // caller's catch.
                throw;
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Logger.WriteLine("Connection to 443 failed: " + response.StatusDescription);
                // BadRequest means the server answered, so it counts as reachable. Other non-OK
                // codes return false.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    response.Close();
                    return true;
                }
                else
                {
                    response.Close();
                    return false;
                }
            }

            response.Close();
            Logger.WriteLine("Connection to 443 succeeded");
            return true;
        }

        /// <summary>
        /// Returns true when a user object with the given mailbox GUID exists under the DE path and
        /// throws otherwise, so it never returns false.
        /// </summary>
        private static bool FindmailboxInAD(string DE, string mailboxGUID)
        {
            
            using (DirectorySearcher search = new DirectorySearcher(DE))
            {
                // The GUID is converted by ESWUtils.GetADGuidString before being placed in the
                // filter on msExchMailboxGuid.
                string dirSrch = "(&(objectClass=user)(msExchMailboxGuid=" + ESWUtils.GetADGuidString(mailboxGUID) + "))";

                search.Filter = dirSrch;
                search.SearchScope = SearchScope.Subtree;
                search.PropertiesToLoad.Add("mail");
                search.PropertiesToLoad.Add("displayname");
                search.PropertiesToLoad.Add("samaccountname");

                // Only whether a result exists is checked; the loaded properties are not read.
                SearchResult result = search.FindOne();
                if (result == null)
                {
                    throw new EswFindMailboxException("@@##RCanNotFindMailboxInADText@@");
                }

                return true;
            }
        }

        /// <summary>
        /// Resolves the domain to addresses and throws an EswException with the domain-name token
        /// when it is empty or resolves to nothing; any other exception is wrapped with the same
        /// token.
        /// </summary>
        private static bool HardCheckDomainName(string domain)
        {
            try
            {
                if (string.IsNullOrEmpty(domain))
                {
                    throw new EswException("@@ESDiagnostics/DomainNameError@@");
                }
                
                if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    // localhost is replaced by the machine's host name before resolution.
                    domain = System.Net.Dns.GetHostName();
                }
                
                List<string> addressList = ESWUtils.GetIPListFromDomain(domain);
                // The list ends with the domain name itself, so fewer than two entries means that
                // no address resolved: a bad domain name.
                if (addressList.Count < 2)
                {
                    throw new EswException("@@ESDiagnostics/DomainNameError@@");
                }

                return true;
            }
            catch (EswException) 
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/DomainNameError@@", ex);
            }
        }

        /// <summary>
        /// Turns a false result or any exception from PingServer into an EswException with the ping
        /// token.
        /// </summary>
        private static bool HardCheckPingServer(string name)
        {
            try
            {
                if (PingServer(name))
                {
                    return true;
                }
                else
                {
                    throw new EswException("@@ESDiagnostics/PingError@@");
                }
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/PingError@@", ex);
            }
        }

        /// <summary>
        /// Turns a false result or any exception from Check443Port, including rethrown web errors,
        /// into an EswException with the port token.
        /// </summary>
        private static bool HardCheck443Port(string name)
        {
            try
            {
                if (Check443Port(name))
                {
                    return true;
                }
                else
                {
                    throw new EswException("@@ESDiagnostics/Ping433Error@@");
                }
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException("@@ESDiagnostics/Ping433Error@@", ex);
            }
        }

        /// <summary>
        /// Uses the same 401-then-"/EWS" order as GetErrorMessage but falls back to an
        /// unknown-error token instead of the raw text.
        /// </summary>
        private static string GetEwsExceptionText(Exception ex)
        {
            if (ex.Message.Contains("401"))
            {
                return "@@ESDiagnostics/LoginError@@";
            }

            if (ex.Message.Contains("/EWS"))
            {
                return "@@ESDiagnostics/EWSUnavailableError@@";
            }

            return "@@ESDiagnostics/UnknownError@@";
        }

        /// <summary>
        /// Tells a login failure from an impersonation failure. The first Connect uses CP as given;
        /// if it fails with sourceName set, sourceName is cleared and Connect is retried. A retry
        /// that connects means the credentials work without sourceName, so impersonation is
        /// reported; a retry that returns null means a login error.
        /// </summary>
        private static bool HardCheckImpersonationAndConnection(ConnectionParameters CP, ESWrapper mailbox)
        {
            try
            {
                try
                {
                    if (mailbox.Connect(CP) != null) return true;
                }
                catch (EswException esEx)
                {
                    // With sourceName already null a retry would repeat the same attempt, so the
                    // failure is reported directly.
                    if (CP.sourceName == null)
                    {
                        throw new EswException(GetEwsExceptionText(esEx), esEx);
                    }
                }

                // Changes sourceName on CP before the second Connect.
                CP.sourceName = null;
                if (mailbox.Connect(CP) != null) 
                {
                    throw new EswException("@@ESDiagnostics/ImpersonationError@@");
                }
                else
                {
                    throw new EswException("@@ESDiagnostics/LoginError@@");
                }
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EswException(GetEwsExceptionText(ex), ex);
            }
        }
    }
}

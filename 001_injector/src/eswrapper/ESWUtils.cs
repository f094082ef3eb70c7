/*
 * Static helpers for the wrapper. They turn server version info into a product name, shape GUIDs,
 * user names and mail addresses, open a directory entry through RootDSE, resolve a host to IPv4
 * strings, and find an extended property by tag or id. ReplaceImgLinks rewrites inline cid: image
 * links in an HTML body to files in the temp folder. It calls the private SaveAttachment once for
 * each image whose content id matches a file attachment, and it only rewrites the link when that
 * save succeeds. The methods share no state with each other and can be called in any order.
 */
using System;
using System.Collections.Generic;
using ExchangeWebServices = injector.eswrapper.ExchangeWebServices;
using System.DirectoryServices;
using System.Security.Principal;
using System.Net;
using System.Diagnostics;
using System.Net.Sockets;

namespace injector.eswrapper
{
    internal static class ESWUtils
    {
        #region ES STUFF

        private static bool isFromBad = false;

        /// <summary>
        /// Translates server version number to ES product name
        /// </summary>
        /// <param name="info">server version info</param>
        /// <returns>ES product name</returns>
        public static string GetESProductName(ExchangeWebServices.ServerVersionInfo info)
        {
            ///
            /// ES 2007 
            ///
            if (info.MajorVersion == 8)
            {
                // Under major 8 and 14 the minor version picks the name. A minor outside 0 to 3
                // matches none of the checks and falls through to the final return.
                if (info.MinorVersion == 0) // RTM 
                    return "Microsoft Exchange Server 2007";
                if (info.MinorVersion == 1) // SP1
                    return "Microsoft Exchange Server 2007 SP1";
                if (info.MinorVersion == 2) // SP2
                    return "Microsoft Exchange Server 2007 SP2";
                if (info.MinorVersion == 3) // SP3
                    return "Microsoft Exchange Server 2007 SP3";
            }

            ///
            /// ES 2010
            ///
            if (info.MajorVersion == 14)
            {
                if (info.MinorVersion == 0) // RTM
                    return "Microsoft Exchange Server 2010";
                if (info.MinorVersion == 1) // SP1
                    return "Microsoft Exchange Server 2010 SP1";
                if (info.MinorVersion == 2) // SP2
                    return "Microsoft Exchange Server 2010 SP2";
                if (info.MinorVersion == 3) // SP3
                    return "Microsoft Exchange Server 2010 SP3";
            }

            ///
            /// ES 2013
            ///
            if (info.MajorVersion == 15)
            {
                // Under major 15 the minor version is not read and the build number picks the
                // name. An unlisted build, for example 1497, gets the plain 2013 name below.
                if (info.MajorBuildNumber == 466)  // Preview
                    return "Microsoft Exchange Server 2013 Preview";
                if (info.MajorBuildNumber == 516)  // RTM
                    return "Microsoft Exchange Server 2013 RTM";
                if (info.MajorBuildNumber == 620)  // CU1
                    return "Exchange Server 2013 Cumulative Update 1 (CU1)";
                if (info.MajorBuildNumber == 712)
                {
                    // Build 712 is split by MinorBuildNumber. Exactly 22 gives the first CU2 name;
                    // any other minor build, such as 24, gives the v2 name.
                    if (info.MinorBuildNumber == 22)  // CU2
                        return "Exchange Server 2013 Cumulative Update 2 (CU2)";
                    return "Exchange Server 2013 Cumulative Update 2 (CU2-v2)";
                }
                if (info.MajorBuildNumber == 775)  // CU3
                    return "Exchange Server 2013 Cumulative Update 3 (CU3)";
                if (info.MajorBuildNumber == 847)  // SP1(CU4) 
                    return "Exchange Server 2013 Service Pack 1 (SP1) (CU4)";
                if (info.MajorBuildNumber == 1076)  // CU8
                    return "Exchange Server 2013 Service Pack 1 (SP1) (CU8)";
                // Maybe new ES2013 version
                return "Microsoft Exchange Server 2013";
            }

            // Any other major version, and an unmatched minor under 8 or 14, returns the same name
            // as major 8 minor 0.
            return "Microsoft Exchange Server 2007";
        }

        /// <summary>
        /// Translates SID string to a true directory entry. This is used in building the LocalAppData dir
        /// </summary>
        /// <param name="guid">guid endored string</param>
        /// <returns>Endored guid string</returns>
        public static string GetADGuidString(string guid)
        {
            string binguid = "";
            // new Guid throws on null or on text that is not a GUID, and nothing here catches it.
            Guid g1 = new Guid(guid);
            // ToByteArray gives 16 bytes with the first three groups in little-endian order. For
            // example, 00112233-4455-6677-8899-aabbccddeeff yields 33 22 11 00 55 44 77 66 88 99
            // AA BB CC DD EE FF.
            byte[] bytes = g1.ToByteArray();

            foreach (byte b in bytes)
            {
                // Each byte becomes a backslash plus two upper-case hex digits, the escaped binary
                // form LDAP filters accept. The result is therefore always 48 characters and
                // starts \33\22\11\00 for the example above.
                binguid += @"\" + String.Format("{0:X2}", b);
            }
            return binguid;
        }

        /// <summary>
        /// Returns current forest's Directory Entry
        /// </summary>
        /// <param name="propName">Directory Entry Property</param>
        /// <returns>Directory Entry</returns>
        public static DirectoryEntry GetDirectoryEntry(string propName = "defaultNamingContext")
        {
            // Every failure in the lookup, including a property missing from RootDSE, is rethrown
            // as EswADException with the original as inner exception.
            try
            {
                Logger.WriteLine("GetDirectoryEntry propName: " + propName);
                // RootDSE is only read to find the path and is disposed when the block ends. The
                // returned entry is not disposed, so the caller owns it.
                using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
                {
                    // Indexing [0] throws when the property has no value; that lands in the catch
                    // below.
                    string dsPath = (string)rootDSE.Properties[propName][0];
                    Logger.WriteLine("GetDirectoryEntry path: " + dsPath);

                    // The new entry binds with AuthenticationTypes.None and no explicit
                    // credentials. No server is contacted until the caller first uses it.
                    return new DirectoryEntry
                    {
                        Path = "LDAP://" + dsPath,
                        AuthenticationType = AuthenticationTypes.None
                    };
                }
            }
            catch (Exception e) { throw new EswADException(e.Message, e); }
        }

        /// <summary>
        /// Returns the user name of the current account
        /// </summary>
        /// <returns>Username</returns>
        public static string GetCurrentUsername()
        {
            // from this string and remove a possible leading domain like TESTFS\TestUser
            string userName = WindowsIdentity.GetCurrent().Name;
            // Get user name from userName
            userName = userName.Substring(userName.LastIndexOf('\\') + 1);

            // When the name has no backslash, LastIndexOf returns -1, so the +1 start is 0 and the
            // whole identity name is kept.
            return userName;
        }

        /// <summary>
        /// Returns the part before the first @. With keepDomainInUsername set, the address comes
        /// back untouched, even when it is null.
        /// </summary>
        public static string GetNameFromAddress(string address, bool keepDomainInUsername)
        {
            if (keepDomainInUsername) return address;
            if (address == null) return null;
            // Retrieve Name portion from given "Name@Domain" string
            int iAt = address.IndexOf('@');
            string localAddress = "";
            // iAt must be above zero, so an address with no @, or one starting with @, is returned
            // whole. name@domain gives name.
            if (iAt > 0)
                localAddress = address.Substring(0, iAt);
            else
                localAddress = address;
            return localAddress;
        }

        /// <summary>
        /// Get IP list for the given domain
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <returns>List<string> of ips</returns>
        public static List<string> GetIPListFromDomain(string domain)
        {
            List<string> ips = new List<string>();

            // A null or empty domain is the only input that throws; DNS failures further down are
            // swallowed.
            if (string.IsNullOrEmpty(domain))
                throw new EswException("@@ESDiagnostics/DomainNameError@@");

            // localhost, in any letter case, is replaced by this machine's host name, and that
            // name is also what gets appended at the end.
            if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                domain = Dns.GetHostName();
                Logger.WriteLine("LocalHost name: " + domain);
            }

            try
            {
                var hostEntry = Dns.GetHostEntry(domain);
                Logger.WriteLine("Address List for: " + domain);
                foreach (IPAddress IP in hostEntry.AddressList)
                {
                    Logger.WriteLine("ADDRESS " + IP.ToString());

                    // Only IPv4 addresses are kept; IPv6 entries are logged but skipped.
                    if (IP.AddressFamily == AddressFamily.InterNetwork)
                        ips.Add(IP.ToString());
                }
                Logger.WriteLine("**************");
            }
            catch (Exception ex)
            {
                // A failed lookup is only written to Trace and the method carries on, so the
                // result then holds just the name.
                Trace.WriteLine(ex.Message);
            }

            // Finally add domain for the ImpersonateUser
            ips.Add(domain);
            // The list always ends with the domain or host name, so it is never empty. A host with
            // one IPv4 address a.b.c.d and one IPv6 address yields [a.b.c.d, host].
            return ips;
        }

        /// <summary>
        /// Returns the first entry, in array order, whose tag or id equals ID. It returns null when
        /// the array is null or nothing matches.
        /// </summary>
        public static ExchangeWebServices.ExtendedPropertyType GetExtendedPropertyByID(ExchangeWebServices.ExtendedPropertyType[] extProps, int ID)
        {
            if (extProps == null)
            {
                Logger.WriteLine("GetExtendedPropertyByID: No extProps[]!!!");
                return null;
            }

            foreach (var item in extProps)
            {
                // A pointer to a mapi property has to have PropertyTag set
                if (item.ExtendedFieldURI.PropertyTag != null)
                {
                    // So check if the PropTag is equal to the Converted PropTag from ID
                    string right = item.ExtendedFieldURI.PropertyTag.Substring(2);
                    // The first two characters are cut and the rest is read as base 16, so a tag
                    // "0x0037" becomes 55. A tag that is not hex makes Convert throw out of this
                    // method.
                    Int32 LL = Convert.ToInt32(right, 16);

                    if (LL == ID)
                    {
                        return item;
                    }
                }
                else if (item.ExtendedFieldURI.PropertyId == ID)
                {
                    // Entries without a PropertyTag are compared on PropertyId instead.
                    return item;
                }
            }

            Logger.WriteLine("GetExtendedPropertyByID: Didn't find prop --> " + ID.ToString());
            return null;
        }

        /// <summary>
        /// Rewrites each &lt;img&gt; whose src="cid:ID" names a saved file attachment so that it
        /// points to that file in the temp attachments folder. Images that are unmatched, or whose
        /// save fails, keep their cid link.
        /// </summary>
        public static string ReplaceImgLinks(string htmlBody, List<ExchangeWebServices.AttachmentType> attachments)
        {
            // With no body, or with no attachments, the input is returned unchanged.
            if (htmlBody == null || attachments == null || attachments.Count == 0)
                return htmlBody;

            Dictionary<string, ExchangeWebServices.FileAttachmentType> dictAttaches = new Dictionary<string, ExchangeWebServices.FileAttachmentType>();

            foreach (var item in attachments)
            {
                // Only file attachments with a usable content id are indexed, and "unk" counts as
                // no id. Two attachments with the same content id make Add throw.
                if (item is ExchangeWebServices.FileAttachmentType && !String.IsNullOrEmpty(item.ContentId) && item.ContentId != "unk")
                {
                    dictAttaches.Add(item.ContentId, item as ExchangeWebServices.FileAttachmentType);
                }
            }

            // The folder is <temp>attachments\ and the content id itself becomes the file name.
            // That is why only the cid: prefix needs replacing below.
            var path = System.IO.Path.GetTempPath() + "attachments" + '\\';
            string pathSrc = "src=\"file:///" + path;
            int iStart = 0, iEnd = 0, iSearch = 0;
            string contentId = "";
            ExchangeWebServices.FileAttachmentType attach;
            string strResult = htmlBody;
            do
            {
                iStart = strResult.IndexOf("<img", iSearch);
                if (iStart < 0)
                    break;
                var k0 = "src=\"cid:";
                // This search starts at the <img position but is not bounded by that tag, so it
                // may find a cid link further on in the body.
                iStart = strResult.IndexOf(k0, iStart);
                // Less than 1 also covers not found, which is -1.
                if (iStart < 1)
                    break;
                iStart += k0.Length;
                iEnd = strResult.IndexOf('"', iStart);
                // contentId runs from just after the prefix up to the next double quote.
                contentId = strResult.Substring(iStart, iEnd - iStart);
                if (dictAttaches.TryGetValue(contentId, out attach) && attach != null && SaveAttachment(attach, path))
                {
                    strResult = strResult.Remove(iStart - k0.Length, k0.Length);
                    strResult = strResult.Insert(iStart - k0.Length, pathSrc);
                    // The next pass resumes at the first "> after the rewritten attribute; if
                    // there is none, the loop ends.
                    iSearch = strResult.IndexOf("\">", iStart - k0.Length);
                    if (iSearch < 0)
                        break;
                }
                else
                {
                    // An unmatched id resumes the search at its closing quote, so the same link is
                    // not found again.
                    iSearch = iEnd;
                }
            } while (iSearch > 0);
            return strResult;
        }

        /// <summary>
        /// The name match is exact and case-sensitive. With no match the value 0 of T is returned
        /// whether or not T defines a member for 0, so an unknown name looks the same as the zero
        /// member. T must be an enum type or Enum.GetNames throws.
        /// </summary>
        public static T GetEnumByName<T>(string strValue)
        {
            foreach (string ename in Enum.GetNames(typeof(T)))
                if (strValue == ename)
                    return (T)Enum.Parse(typeof(T), ename);
            // here is equivalent of an else if no enum found
            return (T)Enum.ToObject(typeof(T), 0);
        }
        #endregion // ES STUFF end

        #region HELPER
        /// <summary>
        /// Writes the attachment bytes to path under its content id and reports success. Any
        /// exception is traced and turned into false, and ReplaceImgLinks then leaves that image's
        /// link alone.
        /// </summary>
        private static bool SaveAttachment(ExchangeWebServices.FileAttachmentType attachment, string path)
        {
            try
            {
                string basePath = System.IO.Path.GetFullPath(path);
                string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, attachment.ContentId));
                // The resolved file must lie under the base folder and must not be the folder
                // itself. A content id such as ..\x, which resolves outside the folder, is refused
                // before anything is written.
                if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || filePath.Length == basePath.Length)
                    return false;
                // The folder is created on demand, and an existing file with the same name is
                // overwritten.
                System.IO.Directory.CreateDirectory(path);
                System.IO.File.WriteAllBytes(filePath, attachment.Content);
            }
            catch (Exception e) { Trace.WriteLine(e.Message); return false; }
            return true;
        }
        #endregion // HELPER end

        #region DEBUG
        /// <summary>
        /// Does nothing unless ESWrapper.bDebug is set. xmlData is passed by ref so that it can be
        /// replaced for the caller.
        /// </summary>
        public static void DebugXML(ref string xmlData)
        {
            if (ESWrapper.bDebug)
            {
                if (isFromBad)
                {
                    xmlData = @"C:\Users\elvono\Desktop\bad.xml";
                }
                else
                {
                    // In debug mode the XML is written to LastXML.xml in the current working
                    // directory, replacing whatever the previous call wrote.
                    System.IO.StreamWriter s = new System.IO.StreamWriter("LastXML.xml");
                    s.Write(xmlData);
                    s.Close();
                }
            }
        }
        #endregion // DEBUG end
    }
}

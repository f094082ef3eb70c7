/*
 * Wraps Exchange Web Services mailbox access behind the iInjector interface and turns servers,
 * mailboxes, folders and items into NodeInfo, ItemInfo and DataInfo objects for a tree-style
 * browser. Connect resolves a domain to addresses, builds an ESMailboxManager and registers the
 * mailbox. Every later call takes an ObjId whose EWSid keys idTable, and that entry's ID.RootId
 * then selects the mailbox manager from mapIdMailbox. Numeric ids for servers, mailboxes, folders
 * and items all come from one counter, idCount, guarded by csIdCount; read-modify-write updates of
 * idTable entries go under csIdTableLock. Item previews are built from body, attachment and
 * property-table views, and the property helpers near the end fill the table.
 */
using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector.eswrapper.LZFU;
using injector.eswrapper.xmlparser;
using injector.eswrapper.ExchangeWebServices;

using System.IO;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Net.Security;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Linq;
using System.Management.Automation;

using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
using DirectorySearcher = System.DirectoryServices.DirectorySearcher;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;
using System.Runtime.InteropServices;

using DateTime = System.DateTime;

namespace injector.eswrapper
{
/// <summary>
/// All id maps and counters are instance fields, so each ESWrapper has its own id space. An ObjId
/// handed out by one instance cannot be resolved by another, because lookups go through this
/// instance's idTable and mapIdMailbox.
/// </summary>
public class ESWrapper : iInjector
{
	/// <summary>
	/// Used only as the initial capacity of the field list in FillDataItemInfo; the list grows if
	/// more fields are added.
	/// </summary>
	const int FLDCNT = 7;
	/// <summary>
	/// Held around read-modify-write of idTable entries, such as counter changes and the batch
	/// insert in GetSubLayer. Wherever both locks are held (CreateItemInFolder, CreateFolder,
	/// FolderCreationEvent), this one is taken first and csIdCount inside it. Keep that order in
	/// new code so two threads cannot each hold one lock while waiting for the other.
	/// </summary>
	private object csIdTableLock;
	/// <summary>
	/// Guards increments of idCount and the additions to mapIdServer, mapIdMailbox and
	/// mapNameMailboxId made in Connect, so two concurrent calls never receive the same numeric id.
	/// </summary>
	private object csIdCount;
	/// <summary>
	/// Central registry keyed by EWS id string: a folder id, an item id, or a mailbox's connection
	/// folder id. The value holds the numeric ObjId handed to callers, the display name and cached
	/// item and folder counts. Every public lookup starts here through ObjId.EWSid.
	/// </summary>
	private Dictionary<string, EntityInfo> idTable;
	/// <summary>
	/// Domain string to server id. Every mailbox connected under the same domain text reuses one
	/// server id, so they appear under one server node.
	/// </summary>
	private Dictionary<string, UInt64> mapIdServer;
	/// <summary>
	/// Mailbox numeric id (the RootId carried by that mailbox's entries) to the manager that talks
	/// to the server. A reconnect replaces the value in place, so existing ids keep working with
	/// the new connection.
	/// </summary>
	private Dictionary<UInt64, ESMailboxManager> mapIdMailbox;
	/// <summary>
	/// Key built by GetEmailAddress (user and resolved IP, or SMTP) to the mailbox's connection
	/// folder EWS id. A hit here tells Connect that the mailbox is already registered and that its
	/// ids must be reused rather than reissued.
	/// </summary>
	private Dictionary<string, string> mapNameMailboxId;
	/// <summary>
	/// GUID string to mailbox numeric id; GetMailboxByGuid reads it and then resolves the id
	/// through mapIdMailbox.
	/// </summary>
	private Dictionary<string, UInt64> mapGuidMailboxId;
	/// <summary>
	/// When a handler is attached, GetSubLayer passes each folder node to it instead of adding it
	/// to the returned list, so the caller gets an empty list.
	/// </summary>
	public event FolderDelegate OnGetNode;
	/// <summary>
	/// When a handler is attached, GetItems passes each item to it instead of collecting it, and
	/// returns an empty list.
	/// </summary>
	public event ItemDelegate OnGetItem;
	/// <summary>
	/// Raised from FolderCreationEvent after a mailbox manager reports a new folder and that folder
	/// has been registered in idTable.
	/// </summary>
	public event FolderCreateDelegate OnFolderCreate;

	/// <summary>
	/// Starts with empty maps, local-time display, system folders hidden and XML dumping off.
	/// Logging goes to the temp directory until InitLog is called. The only init parameter read is
	/// "dumpxml", through ParseInitParams.
	/// </summary>
	public ESWrapper(List<InitParam> initParams = null)
	{
		idTable = new Dictionary<string, EntityInfo>();
		mapIdMailbox = new Dictionary<UInt64, ESMailboxManager>();
		mapNameMailboxId = new Dictionary<string, string>();
		mapGuidMailboxId = new Dictionary<string, UInt64>();
		mapIdServer = new Dictionary<string, UInt64>();
		bDumpXML = false;
		idCount = 0;
		isLocalTimeZone = true;
		bShowSystemFolders = false;
		// The two lock objects must exist before any Connect or listing call, because those
		// methods lock on them without null checks.
		csIdTableLock = new Object();
		csIdCount = new Object();
		Logger.SetPath(Path.GetTempPath());
		if (initParams != null)
		{
			ParseInitParams(initParams);
		}
	}

	/// <summary>
	/// Affects only later GetSubLayer calls; nodes already returned are not filtered again.
	/// </summary>
	public void SetShowSystemFolders(bool bShow)
	{
		bShowSystemFolders = bShow;
	}

	/// <summary>
	/// The flag is set through a static member of ESMailboxManager, not on any one connected
	/// mailbox.
	/// </summary>
	public void SetIsThrowMailboxMismatchExceptionFlag(bool flag)
	{
		ESMailboxManager.SetIsThrowMailboxMismatchExceptionFlag(flag);
	}

	public bool InitLog(string path)
	{
		// Any exception from Logger.SetPath, such as a bad path, is swallowed and reported as
		// false; on false the previous log path stays in place.
		try
		{
			Logger.SetPath(path);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static string GetGuidFromXml(string inXML)
	{
		// Parses the XML with the Exchange2013 schema setting and no mailbox. This needs no
		// connection and can be called before Connect.
		XmlItemParser xmlParser = new XmlItemParser(inXML, null, ExchangeVersionType.Exchange2013);
		return xmlParser.GetMailboxGUID();
	}

	public static string GetDBVersionFromXml(string inXML)
	{
		XmlItemParser xmlParser = new XmlItemParser(inXML, null, ExchangeVersionType.Exchange2013);
		return xmlParser.GetDBVersion();
	}

	/// <summary>
	/// Return CAS
	/// </summary>
	/// <returns></returns>
	public string GetCAS()
	{
		// Looks up Exchange servers under the AD configuration naming context and returns one
		// client-access server as an FQDN. It returns null when AD has no Exchange server or none
		// of them has the client-access role. Every other failure, including a missing attribute
		// on a result, becomes EswADException.
		string cas = null;
		try
		{
			//connect to GC
			string adressName = ESWUtils.GetDirectoryEntry("configurationNamingContext").Path.ToString();
			DirectorySearcher searcher = new DirectorySearcher(adressName);
			searcher.SearchRoot = new DirectoryEntry(adressName);
			string sQuery = "(objectCategory=msExchExchangeServer)";
			searcher.Filter = sQuery;
			searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
			// Only the common name and the role bitmask are loaded. Both are indexed at [0] below,
			// so a server without msExchCurrentServerRoles makes the whole call throw
			// EswADException.
			searcher.PropertiesToLoad.Add("cn");
			searcher.PropertiesToLoad.Add("msExchCurrentServerRoles");
			SearchResultCollection results = searcher.FindAll();
			if (results.Count == 0)
			{
				Logger.WriteLine("Can not to find Exchange servers in AD");
				return null;
			}

			List<SearchResult> casList = new List<SearchResult>();
			foreach (SearchResult server in results)
			{
				// A server qualifies either by one of the two exact role values or by having the
				// ClientAccess bit set in its role mask. The first test is needed because an exact
				// value match says nothing about the ClientAccess bit.
				if(0x4001==Convert.ToInt32(server.Properties["msExchCurrentServerRoles"][0]) || 0x4037==Convert.ToInt32(server.Properties["msExchCurrentServerRoles"][0]))
				{
					casList.Add(server);
				}
				else if ((ExServerRole.ClientAccess & (ExServerRole)Convert.ToInt32(server.Properties["msExchCurrentServerRoles"][0])) != 0)
				{
					casList.Add(server);
				}
			}
			if (casList.Count == 0)
			{
				Logger.WriteLine("Can not to find CAS in AD");
				return null;

			}
			Logger.WriteLine("CAS Count: " + casList.Count);
			// Besides logging, this loop leaves cas holding the cn of the last qualifying server,
			// which is the default choice.
			foreach (SearchResult s in casList)
			{
				cas = s.Properties["cn"][0].ToString();
				Logger.WriteLine("CAS entry: " + cas);
			}

			// The default is replaced by a server whose role value is exactly 0x4001. When several
			// match, the last one wins.
			foreach (SearchResult s in casList)
			{
				if (Convert.ToInt32(s.Properties["msExchCurrentServerRoles"][0]) == 0x4001) // it is Admin and CAS. We need it.
				{
					cas = s.Properties["cn"][0].ToString();
				}
			}
			// Because cas was already set in the logging loop, this branch runs only when that
			// last cn is an empty string.
			if (string.IsNullOrEmpty(cas))
			{
				// Let`s use the first CAS
				cas = casList[0].Properties["cn"][0].ToString();
			}
			Logger.WriteLine("CAS: " + cas);
			// The host name becomes an FQDN by appending this machine's DNS domain. For example,
			// cn X and machine domain D give "X.D". If the machine domain is empty, the result
			// ends with a bare dot.
			cas = cas + "." + System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
			Logger.WriteLine("CAS FQDN: " + cas);
		}
		catch (Exception ex)
		{
			throw new EswADException(string.Format("!!!AD problems with CAS"), ex);
		} // if any error
		return cas;
	}

	public ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null,
		string password = null)
	{
		// Builds ConnectionParameters for a mailbox found in AD by its GUID and, optionally, tests
		// them with Connect. Failures are not thrown: EswException and every other exception are
		// logged and reported through pars.IsConnected = false, so callers must check that flag.
		ConnectionParameters pars = new ConnectionParameters();
		try
		{
			Logger.WriteLine("*ConnectionParametersByMailboxGuid*");
			Logger.WriteLine("GUID: " + guid);

			// The literal "PublicFolder" skips GUID parsing and AD lookup. Any other value goes
			// through new Guid(guid), and a malformed GUID throws FormatException, which the
			// generic catch below turns into IsConnected = false.
			if (guid == "PublicFolder")
			{
				return GetConnectionParametersForPublicFolder();
			}
			// for test
			Guid _guid = new Guid(guid);

			// Explicit credentials are used only when both the username and the password are
			// non-empty; if either one is missing, the current Windows credentials are used and
			// any supplied value is ignored.
			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
			{
				pars.username = username;
				pars.password = password;
				Logger.WriteLine("connecting username: " + pars.username);
				pars.bUseDefaultCredentials = false;
			}
			else
			{
				pars.bUseDefaultCredentials = true;
			}

			// Impersonation is the default because the connecting account is usually not the
			// mailbox owner. It is switched off below when the two accounts match.
			pars.bUseImpersonation = true;
			pars.guid = guid;
			pars.sourceName = "unknown";

			//connect to GC
			string adressName = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
			Logger.WriteLine("aDE: " + adressName);
			DirectorySearcher searcher = new DirectorySearcher(adressName);
			// The AD search matches the msExchMailboxGuid attribute, so the GUID string is first
			// converted by ESWUtils.GetADGuidString into the form that filter needs.
			string sQuery = String.Format("(&(objectClass=user)(msExchMailboxGuid={0}))", ESWUtils.GetADGuidString(guid));
			searcher.Filter = sQuery;
			searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
			searcher.PropertiesToLoad.Add("mail");
			searcher.PropertiesToLoad.Add("displayname");
			searcher.PropertiesToLoad.Add("samaccountname");
			searcher.PropertiesToLoad.Add("msExchRecipientTypeDetails");
			//find the user
			SearchResult user = searcher.FindOne();
			// A missing user becomes EswFindMailboxException, which the first catch logs and
			// reports as IsConnected = false.
			if (user == null)
			{
				throw new EswFindMailboxException(string.Format("Can not find mailbox in AD"));
			}
			// Each property is read at [0]. A user lacking mail, samaccountname or
			// msExchRecipientTypeDetails throws, and the generic catch reports it as not
			// connected.
			string m = user.Properties["msExchRecipientTypeDetails"][0].ToString();
			pars.mbUsername = user.Properties["samaccountname"][0].ToString();
			pars.sourceName = user.Properties["mail"][0].ToString();
			Logger.WriteLine("msExchRecipientTypeDetails = " + m);
			// The recipient type is compared as text against the numeric UserMailbox value. Any
			// other type, not only a public-folder mailbox, is redirected to the public-folder
			// parameters, which discards the credentials set above.
			if (m != Convert.ToString((int) RecipientTypeDetail.UserMailbox))
			{
				Logger.WriteLine("Current Mailbox is PublicFolder mailbox");
				return GetConnectionParametersForPublicFolder();
			}

			// GetCAS throws EswADException on AD errors, which lands in the first catch. It
			// returns null only when no suitable server exists, and then the fallback below is
			// used.
			string cas = GetCAS();
			if (!String.IsNullOrEmpty(cas))
			{
				pars.domain = cas;
			}
			else
			{
				// Fallback domain is the text after the first '@' of the mail attribute. If there
				// is no '@', IndexOf gives -1, the start index becomes 0 and the whole address is
				// used as the domain.
				pars.domain = pars.sourceName.Substring(pars.sourceName.IndexOf("@") + 1);
			}

			Logger.WriteLine("username: " + pars.mbUsername);
			Logger.WriteLine("address: " + pars.sourceName);
			Logger.WriteLine("domain: " + pars.domain);
			Logger.WriteLine(string.Format("user: {0}; curUser: {1}", pars.username, ESWUtils.GetCurrentUsername()));
			// When the mailbox belongs to the account running this process, connecting as that
			// account reaches the mailbox directly, so impersonation is turned off.
			if (pars.mbUsername == ESWUtils.GetCurrentUsername())
			{
				pars.bUseImpersonation = false;
			}

			// Connect can also throw instead of returning null. Both outcomes end in a catch below
			// with IsConnected = false, while the other fields already set stay filled.
			if (bCheckConnection && this.Connect(pars) == null)
			{
				throw new EswException(string.Format("Unable to connect to mailbox"));
			}

		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			pars.IsConnected = false;
		}
		catch (Exception e)
		{
			Logger.WriteError(e);
			pars.IsConnected = false;
		}

		return pars;
	}

	public List<string> GetDiagnostics(ConnectionParameters pars)
	{
		// Both diagnostic entry points receive this instance, so the checks can run their own
		// connection attempts through it.
		return Diagnostics.GetDiagnostics(pars, this);
	}

	public string GetDiagnosticsForExpert(string domain, string username, string password, string smtp, bool bDefaultCredential = false)
	{
		ConnectionParameters pars = new ConnectionParameters(domain, username, password, smtp, bDefaultCredential);
		return Diagnostics.GetDiagnosticsForExpert(pars, this);
	}

	public string GetDiagnosticsForExpert(ConnectionParameters pars)
	{
		return Diagnostics.GetDiagnosticsForExpert(pars, this);
	}

	/// <summary>
	/// Connect to mailbox by ConnectionParameters
	/// </summary>
	/// <param name="connect">ConnectionParameters</param>
	/// <returns></returns>
	public ConnectionNodes Connect(ConnectionParameters connect)
	{
		// The SMTP address is passed only when impersonation is requested; otherwise null makes
		// the lower Connect work with the credential account's own mailbox.
		return Connect(connect.domain, connect.username, connect.password,
			connect.bUseImpersonation ? connect.sourceName : null, connect.bUseDefaultCredentials,
			connect.IsPublicFolder, connect.KeepDomainInUsername, connect.IsOriginal, connect.dbVersion);
	}

	/// <summary>
	/// Static, so it is shared by every ESWrapper in the process. Each Connect call with a non-null
	/// username overwrites it with the outcome of IsDebugMode for that username.
	/// </summary>
	public static bool bDebug = false;
	/// <summary>
	/// Check if client mode is debug
	/// </summary>
	/// <param name="username"></param>
	/// <returns>debug mode</returns>
	private bool IsDebugMode(ref string username)
	{
		// A "+d" marker in the username switches on debug mode, and everything from the marker
		// onward is removed. For example, "admin+d" becomes "admin", and "adm+dx" becomes "adm".
		// The username is passed by ref, so the caller's value changes too.
		int start = username.IndexOf("+d");
		if (start!=-1)
		{
			username=username.Substring(0,start);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Connect to mailbox by domain name
	/// </summary>
	/// <param name="domain">Domain name</param>
	/// <param name="username">Username to connect. Example: administrator. If mailbox is PublicFolder, set username to @pf</param>
	/// <param name="password">Password to connect</param>
	/// <param name="bDefaultCredential">If true, will be used current credential</param>
	/// <param name="smtp">smtp</param>
	/// <param name="bIsPublicFolder">If true, mailbox is PublicFolder</param>
	/// <param name="keepDomainInUsername">If true, a domain name in the username will not be removed (even if the username is e-mail, we will not extract the first part)</param>
	/// <param name="bIsOriginal"></param>
	/// <param name="sDBVersion"></param>
	/// <returns>null, if connection problems</returns>
	public ConnectionNodes Connect(string domain, string username, string password, string smtp,
		bool bDefaultCredential = false, bool bIsPublicFolder = false, bool keepDomainInUsername = false, bool bIsOriginal = false, string sDBVersion = null)
	{
		if (username != null)
		{
			bDebug=IsDebugMode(ref username);
		}
		// With one or two resolved addresses, the first one is used directly. That path has no
		// port-443 probe and passes keepDomainInUsername as false.
		List<string> domainIPList = GetDomainIPList(domain, bDefaultCredential, ref username, keepDomainInUsername);
		if (domainIPList.Count < 3 && domainIPList.Count != 0)
		{
			return Connect(domain, domainIPList[0], username, password, smtp, bDefaultCredential, bIsPublicFolder,/* keepDomainInUsername=*/false, bIsOriginal, sDBVersion);
		}
		// With three or more addresses, each is probed on port 443 and the first address that both
		// answers and connects is used.
		ConnectionNodes retVal = null;
		bool ret443 = false;
		// retEx starts as a non-null exception and is only ever replaced by another exception, so
		// when no address yields a connection the method always throws. With zero addresses the
		// loop does not run and this DomainNameError exception is thrown.
		Exception retEx = new EswException("@@ESDiagnostics/DomainNameError@@");
		foreach (string domainIP in domainIPList)
		{
			try
			{
				// A probe that throws is logged, remembered as the exception to rethrow if every
				// address fails, and counted as a closed port.
				ret443 = Diagnostics.Check443Port(domainIP);
			}
			catch (Exception e)
			{
				Logger.WriteError(e);
				retEx = e;
				ret443 = false;
			}
			if (ret443)
			{
				// The lower Connect returns null when the mailbox refuses the connection. It can
				// also throw, and that exception escapes this loop immediately without trying the
				// remaining addresses.
				retVal = Connect(domain, domainIP, username, password, smtp, bDefaultCredential, bIsPublicFolder, keepDomainInUsername, bIsOriginal, sDBVersion);
			}

			if (retVal != null)
			{
				break;
			}

			Logger.WriteLine("[WARNING] Could not connect to IP: " + domainIP);
		}
		if ((retVal == null) && (retEx != null))
		{
			throw retEx;
		}
		return retVal;
	}

	private ConnectionNodes Connect(string domain, string domainIP, string username, string password, string smtp,
		bool bDefaultCredential = false, bool bIsPubliFolder = false, bool keepDomainInUsername = false, bool bIsOriginal = false, string sDBVersion = null)
	{
		// Connects to one resolved address and returns the server node plus a one-element mailbox
		// list. It returns null when the manager cannot connect or has no connection folder id. A
		// mailbox already registered under the same address key keeps its old numeric ids and only
		// gets a fresh manager.
		try
		{
			ConnectionNodes connNodes;
			Logger.WriteLine("ConnectToMailbox() >>");

			Logger.WriteLine(String.Format("Domain: {0}\r\nDomainIP: {1}\r\nUsername: {2}\r\nSMTP: {3}\r\nIsDefaultCredential: {4}", domain, domainIP, username, smtp, bDefaultCredential ? "true" : "false"));

			// GetUserName may set smtp to null when it names the same account as the username,
			// which switches the names below to the user@host form.
			string userName = GetUserName(username, bDefaultCredential, ref smtp, keepDomainInUsername);
			// Two different names are built. emailAddress uses the resolved IP and keys
			// mapNameMailboxId, so the same mailbox reached through a different IP counts as new.
			// mailboxName uses the domain text and becomes the fallback display name.
			string emailAddress = GetEmailAddress(userName, smtp, domainIP, bIsPubliFolder);
			string mailboxName = GetMailboxName(userName, smtp, domain, bIsPubliFolder);
			ESMailboxManager outMailbox = null;
			NodeInfo server = new NodeInfo();
			server.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
			NodeInfo mailbox = new NodeInfo();
			mailbox.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
			List<NodeInfo> nodeList = new List<NodeInfo>();
			ObjId id = null;
			EntityInfo entInfo = new EntityInfo();
			UInt64 idServer = 0;
			Logger.WriteLine(string.Format("Connecting to: {0}", emailAddress));
			Logger.WriteLine(string.Format("Connecting time: {0}", DateTime.Now.ToString("HH:mm:ss")));
			Logger.WriteLine(string.Format("ConnectToMailbox: domain - {0}; name - {1}; smtp - {2}", domainIP, userName, smtp));
			// One server id per domain string, shared by every mailbox connected under that
			// domain.
			lock (csIdCount)
			{
				if (!mapIdServer.TryGetValue(domain, out idServer))
				{
					idServer = ++idCount;
					mapIdServer.Add(domain, idServer);
				}
			}

			// connect to exist mailbox
			string sMailboxFolderId;
			// A hit means this address key was connected before; the stored value is that
			// mailbox's connection folder EWS id, which is also its idTable key.
			if (!mapNameMailboxId.TryGetValue(emailAddress, out sMailboxFolderId))
			{
				Logger.WriteLine("Creating new connection...");
				outMailbox = new ESMailboxManager(domainIP, domain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);
				if (!outMailbox.IsConnected())
				{
					connNodes = null;
					return connNodes;
				}

				string connectionFolderId = outMailbox.GetConnectionFolderId();
				// With bIsOriginal, the caller's database version must be a substring of the
				// server version string; a null version or no match throws
				// EswFindMailboxException. This runs before anything is registered, so a mismatch
				// leaves no trace in the maps.
				if (bIsOriginal)
				{
					// get some db-data from item: FolderCreated (X-DBVersion), ContentIdentifier (.DateTimeCreated)
					if (sDBVersion == null)
					{
						throw new EswFindMailboxException();
					}
					if (!outMailbox.ServerVersion.Contains(sDBVersion))
					{
						throw new EswFindMailboxException();
					}
				}

				if (connectionFolderId == null)
				{
					connNodes = null;
					return connNodes;
				}

				// The single pre-increment gives the mailbox its numeric id. That value keys
				// mapIdMailbox and is also passed as both the object id and the mailbox id of the
				// idTable entry, which is how later lookups get from the entry's RootId back to
				// this manager.
				lock (csIdCount)
				{
					mapIdMailbox.Add(++idCount, outMailbox);
					mapNameMailboxId.Add(emailAddress, connectionFolderId);
					id = AddObjectToIdTable(idCount, idServer, idCount, connectionFolderId,
						outMailbox.GetEmailAddress());
				}
			}
			else
			{
				// Reconnect path. A new manager is always built, so fresh credentials or a new IP
				// take effect, while the numeric ids issued earlier are kept.
				outMailbox = new ESMailboxManager(domainIP, domain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);
				if (!outMailbox.IsConnected())
				{
					connNodes = null;
					return connNodes;
				}

				string connectionFolderId = outMailbox.GetConnectionFolderId();
				if (connectionFolderId == null)
				{
					connNodes = null;
					return connNodes;
				}

				if (bIsOriginal)
				{
					// get some db-data from item: FolderCreated (X-DBVersion), ContentIdentifier (.DateTimeCreated)
					if (sDBVersion == null)
					{
						throw new EswFindMailboxException();
					}
					if (!outMailbox.ServerVersion.Contains(sDBVersion))
					{
						throw new EswFindMailboxException();
					}
				}

				Logger.WriteLine("Reconnecting to mailbox");
				// Swaps the new manager into mapIdMailbox under the old mailbox id, so ObjIds the
				// caller already holds now use this connection. GetInfoByObjId then reads the
				// stored entry back to recover the mailbox and server ids.
				SetMailboxByObjId(sMailboxFolderId, outMailbox); // set connection outMailbox
				GetInfoByObjId(sMailboxFolderId, ref outMailbox, ref entInfo);
				id = entInfo.ID;
				// The server id comes from the stored entry's parent rather than from mapIdServer,
				// so the earlier server grouping is kept even if the domain text differs this
				// time.
				idServer = entInfo.ID.Parent.Id;
			}
			Logger.WriteLine(String.Format("ServerVersion: {0}\nMailbox GUID: {1}", outMailbox.ServerVersion, outMailbox.MailboxGUID));

			Logger.WriteLine("Subscribing to OnFolderCreateInMailbox event...");
			// On every successful connect the wrapper subscribes to the manager's folder-created
			// notification, so folders created through it are registered and forwarded through
			// OnFolderCreate.
			outMailbox.OnFolderCreateInMailbox += new ESMailboxManager.FolderCreateDelegate(FolderCreationEvent);
			Logger.WriteLine("New connection created");

			// server info
			ObjId idServerParent = new ObjId();
			// A parent with Id 0 marks the server node. idCount is pre-incremented and never hands
			// out 0, and GetDataNode tests Parent.Id != 0 to tell a mailbox node from a server
			// node.
			idServerParent.Id = 0;
			idServerParent.RootId = 0;
			ObjId idServerObj = new ObjId();
			idServerObj.Id = idServer;
			idServerObj.RootId = idServer;
			// The server node reuses the mailbox's EWS id, so any lookup made with the server node
			// resolves to the mailbox entry and its manager. Id equals RootId here, which sends
			// GetDataNode down its root branch.
			idServerObj.EWSid = id.EWSid;
			server.Description.DataState = DataState.DATA_LOADED;
			server.Description.obj_id = idServerObj;
			server.Description.Parent = idServerParent;
			server.Description.RootId = idServer;
			server.Description.Alias = @"Server";
			server.CountType = SubView.DIRECT_ZERO;
			server.ListMode = ListMode.TREE;
			server.IconId = (int)IconID.TREE_IMAGE_MAILBOX;
			server.Type = (uint)NodeType.EXCH_SERVER;
			server.Name = domain;

			// in order not to redraw Server name
			if (server.Name == "outlook.office365.com")
			{
				server.Name = "Office 365";
			}

			// mailbox info
			id.Type = (uint)NodeType.EXCH_MAILBOX;
			// The mailbox ObjId is the idTable entry's own object, and setting Type on it above
			// also changes the stored entry.
			mailbox.Description.DataState = DataState.DATA_LOADED;
			mailbox.Description.obj_id = id;
			mailbox.Description.Parent = idServerObj;
			mailbox.Description.RootId = id.Id;
			mailbox.Description.Alias = @"Mailbox";
			mailbox.CountType = SubView.DIRECT_ZERO;
			mailbox.ListMode = ListMode.TREE;
			mailbox.IconId = (int)IconID.TREE_IMAGE_ROOT_FOLDER;
			mailbox.Type = (uint)NodeType.EXCH_MAILBOX;
			nodeList.Add(mailbox);

			// mailbox name
			if (string.IsNullOrEmpty(smtp))
			{
				// Without an SMTP address the server is asked for the primary SMTP; " (PF)" is
				// appended for public folders, and an empty answer falls back to the user@domain
				// name.
				string primarySmtp = outMailbox.GetPrimarySMTP();
				if (bIsPubliFolder && !String.IsNullOrEmpty(primarySmtp))
				{
					// in order not to redraw Mailbox name
					primarySmtp += " (PF)";
				}
				mailbox.Name = String.IsNullOrEmpty(primarySmtp) ? mailboxName : primarySmtp;
			}
			else
			{
				mailbox.Name = mailboxName;
			}
			connNodes = new ConnectionNodes(server, nodeList);
			return connNodes;
		}
        catch (EswException e)
		{
			// Pattern used by the public methods below: EswException is logged and rethrown
			// unchanged, and any other exception is logged and wrapped in EswException with the
			// same message, so callers see only EswException types.
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public static List<FolderTypeIcon> GetFoldersTypeIcon()
	{
		// Six fixed caption and icon pairs in a fixed order; the captions are token strings in the
		// same "@@...@@" form used for the other captions in this class.
		return new List<FolderTypeIcon>
		{
			new FolderTypeIcon("@@MailAndPostText@@", IconID.TREE_IMAGE_EMAIL),
			new FolderTypeIcon("@@CalendarText@@", IconID.TREE_IMAGE_CALENDAR),
			new FolderTypeIcon("@@ContactText@@", IconID.TREE_IMAGE_CONTACTS),
			new FolderTypeIcon("@@NoteText@@", IconID.TREE_IMAGE_NOTE),
			new FolderTypeIcon("@@TaskText@@", IconID.TREE_IMAGE_TASK),
			new FolderTypeIcon("@@JournalText@@", IconID.TREE_IMAGE_JOURNAL)
		};
	}

	/// <summary>
	/// Get list of sub nodes by ObjId
	/// </summary>
	/// <param name="obj">obj</param>
	/// <returns>child objId, null if error problems etc</returns>
	public List<NodeInfo> GetSubLayer(ObjId obj)
	{
		// Lists the child folders of a mailbox or folder. Unknown ObjIds and a null server list
		// both give null. Folders already in idTable keep their numeric ids and only get fresh
		// counts; new folders get new ids. Every listed folder is written back to idTable at the
		// end.
		try
		{
			EntityInfo entInBase = new EntityInfo();
			ESMailboxManager mailbox = null;
			string idSer = null;
			if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
			{
				return null;
			}
			idSer = entInBase.ID.EWSid;

			List<BaseFolderType> subFoldersList = mailbox.GetSubFoldersList(idSer);
			if (subFoldersList == null)
			{
				return null;
			}
			// Only the mailbox root, where Id equals RootId, also gets a public folder appended
			// when the manager can supply one.
			if (obj.Id == entInBase.ID.RootId)
			{
				BaseFolderType publicFolder = null;
				// try to find publicfolder
				if (mailbox.TryToGetPublicFolder(ref publicFolder))
				{
					subFoldersList.Add(publicFolder);
				}
			}
			List<NodeInfo> retList = new List<NodeInfo>(subFoldersList.Count);
			List<EntityInfo> entInfos = new List<EntityInfo>(subFoldersList.Count);
			ObjId subObj = null;
			foreach (var subInfo in subFoldersList)
			{
				// System folders are skipped before they get an id, so a hidden folder never
				// enters idTable through this method.
				if (!bShowSystemFolders && ESMailboxManager.IsSystemFolder(subInfo))
				{
					Logger.WriteLine(String.Format("Skip system folder \"{0}\" type \"{1}\" ", subInfo.DisplayName,
						subInfo.FolderClass));
					continue;
				}
				var descEntInfo = new EntityInfo();
				ESMailboxManager subMailbox = null;
				// On a hit, the ref arguments are overwritten with the folder's own entry;
				// subMailbox is not used afterward.
				if (!GetInfoByObjId(subInfo.FolderId.Id, ref subMailbox, ref descEntInfo))
				{
					lock (csIdCount)
					{
						++idCount;
						// Counts the server did not send are stored as -1. GetItemsCnt reads a
						// negative item count as "ask the server" through GetItemsCntHard.
						descEntInfo = new EntityInfo(idCount, obj.Id, obj.RootId, subInfo.FolderId.Id,
							subInfo.DisplayName, subInfo.TotalCountSpecified ? subInfo.TotalCount : -1,
							subInfo.ChildFolderCountSpecified ? subInfo.ChildFolderCount : -1);
					}
				}
				else
				{
					// Only the counts are refreshed; the existing numeric id and name stay, so
					// nodes the caller already holds keep matching.
					descEntInfo.itemCnt = subInfo.TotalCountSpecified ? subInfo.TotalCount : -1;
					descEntInfo.folderCnt = subInfo.ChildFolderCountSpecified ? subInfo.ChildFolderCount : -1;
				}
				subObj = descEntInfo.ID;
				subObj.Type = (uint)NodeType.EXCH_FOLDER;
				entInfos.Add(descEntInfo);
				NodeInfo infoNode = new NodeInfo();
				infoNode.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
				infoNode.Description.DataState = DataState.DATA_LOADED;
				infoNode.Description.obj_id = subObj;
				// The parent is the caller's ObjId, and RootId is copied from it, so every folder
				// under a mailbox carries that mailbox's id as its root.
				infoNode.Description.Parent = obj;
				infoNode.Description.RootId = obj.RootId;
				infoNode.Description.Alias = @"Folder";
				infoNode.CountType = SubView.DIRECT_LIST;
				infoNode.ListMode = ListMode.CURDIR;
				infoNode.IconId = (int)GetIconByType(subInfo.FolderClass);
				infoNode.Type = (uint)NodeType.EXCH_FOLDER;
				infoNode.Name = subInfo.DisplayName;
				infoNode.Description.base_id.Id = obj.RootId;
				// With a handler attached, nodes are streamed to it and retList stays empty, but
				// all entries are still registered below.
				if (null != OnGetNode)
				{
					OnGetNode(infoNode);
				}
				else
				{
					retList.Add(infoNode);
				}
			}

			// The manager may adjust the counts in the batch before it is stored; it must run
			// before the idTable writes so the stored counts are the adjusted ones.
			mailbox.UpdateSubFoldersCnt(ref entInfos);
			lock (csIdTableLock)
			{
				foreach (var ent in entInfos) // all new data
				{
					// For a folder already present, AddObjectToIdTable puts back the stored ObjId
					// and overwrites the rest. A rename done on the server therefore only updates
					// the name here if the new EntityInfo carries it.
					AddObjectToIdTable(ent);
				}
			}
			return retList;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public int GetSubCnt(ObjId obj)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInBase = new EntityInfo();
			// Unknown ObjIds give 0. Otherwise the cached folder count is returned as is, which
			// can be -1 when the server did not report it.
			if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
			{
				return 0;
			}
			return entInBase.folderCnt;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public List<ItemInfo> GetItems(ObjId obj)
	{
		try
		{
			ESMailboxManager mailbox = null;
			string idSer = null;
			// Reads every item in a folder page by page and returns ItemInfo rows, or streams them
			// to OnGetItem. Items seen before keep their numeric ids. Unknown folder ObjIds give
			// null, while an empty folder gives an empty list.
			List<ItemInfo> retList = new List<ItemInfo>(100);
			EntityInfo entInBase = new EntityInfo();
			if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
			{
				return null;
			}
			idSer = entInBase.ID.EWSid;
			int offset = 0;

			List<ItemType> subList;
			// Paging stops only when FindItems returns null. Each page moves the offset by its own
			// size; for example, pages of 100, 100 and 37 items are requested at offsets 0, 100
			// and 200, and the next request starts at 237.
			while ((subList = mailbox.FindItems(idSer, 100, offset)) != null)
			{
				ObjId descObj = null;
				foreach (var subInfo in subList)
				{
					// On a hit, mailbox and entInBase are overwritten with the item's own entry
					// and its manager, and those values are used for the rest of this iteration.
					if (!GetInfoByObjId(subInfo.ItemId.Id, ref mailbox, ref entInBase))
					{
						lock (csIdCount)
						{
							++idCount;
							// A new item gets the next id and the folder's ids as parent and root.
							// Its counts default to 0 and its type to EXCH_NONE.
							descObj = AddObjectToIdTable(idCount, obj.Id, obj.RootId, subInfo.ItemId.Id, subInfo.Subject);
						}
					}
					else
					{
						descObj = entInBase.ID;
					}
					ItemInfo infoItem = new ItemInfo();
					infoItem.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
					infoItem.Description.Type = (uint)NodeType.EXCH_MESSAGE;
					infoItem.Description.obj_id = descObj;
					infoItem.Description.Parent = obj;
					infoItem.Description.RootId = obj.RootId;
					infoItem.Description.Alias = GetAliasByType(subInfo.ItemClass);
					// Builds the list-view columns (icon, attachment flag, subject, sender,
					// recipients, date) from the item and its extended properties.
					infoItem.Data = FillDataItemInfo(subInfo, mailbox);
					infoItem.Name = !string.IsNullOrEmpty(subInfo.Subject) ? subInfo.Subject : @"No subject";
					if (OnGetItem != null)
					{
						OnGetItem(infoItem);
					}
					else
					{
						retList.Add(infoItem);
					}
				}

				offset += subList.Count;
			}
			return retList;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public int GetItemsCnt(ObjId obj)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInBase = new EntityInfo();
			if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
			{
				return 0;
			}
			// A negative cached count means the server gave no total, so the items are counted on
			// the server instead; that result is not written back to the cache.
			if (entInBase.itemCnt < 0)
			{
				return GetItemsCntHard(obj);
			}
			return entInBase.itemCnt;
		}
		catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public DataInfo GetDataItem(ObjId obj)
	{
		try
		{
			ESMailboxManager mailbox = null;
			string idSer = null;
			EntityInfo entInBase = new EntityInfo();
			List<AttachmentType> attachList = null;
			if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
			{
				return null;
			}
			idSer = entInBase.ID.EWSid;
			// Builds the preview for one item as a DataInfo holding several views. TypeView
			// collects the view kinds with a bitwise OR, so a message with attachments and an HTML
			// body reports both flags. Unknown ObjIds and items the server no longer returns give
			// null.
			ItemType item = mailbox.GetItem(idSer);
			if (item == null)
			{
				return null;
			}
			DataInfo retInfo = new DataInfo();

			retInfo.Description.TypeView = (int)ViewMode.DEFAULT;
			retInfo.Description.obj_id = entInBase.ID;
			retInfo.Description.Parent = entInBase.ID.Parent;
			retInfo.Description.RootId = entInBase.ID.RootId;
			retInfo.Description.Alias = GetAliasByType(item.ItemClass);
			retInfo.Description.DataState = DataState.DATA_LOADED;
			retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;

			// Attachments are fetched before the body is handled because ReplaceImgLinks needs the
			// list to rewrite inline image links.
			attachList = mailbox.FindAttachments(item);
			// The attachments view is added whenever the item reports an attachments array. The
			// file list stays empty if FindAttachments returned null.
			if (item.Attachments != null)
			{
				Data attachData = new Data();
				attachData.Type = ViewMode.ATTACHMENTS;
				retInfo.Description.TypeView |= (int)ViewMode.ATTACHMENTS;
				attachData.Caption = "@@AttachmentsPreviewMsg@@";
				if (attachList != null)
				{
					foreach (var att in attachList)
					{
						FileInfo fileInfo = new FileInfo();
						// AType is 1 for an attached item (such as an embedded message) and 0 for
						// a file attachment.
						fileInfo.AType =
							Convert.ToByte(att is ItemAttachmentType);
						fileInfo.Icon = IconID.TREE_IMAGE_DELETED_ATTACHMENT;
						fileInfo.Name = att.Name;
						// Each attachment's content is downloaded here, one server call per
						// attachment, so preview time grows with the attachment count.
						fileInfo.Body = mailbox.GetAttachmentContent(att);
						attachData.Files.Add(fileInfo);
					}
				}
				retInfo.Views.Add(attachData);
			}
			if (item.Body != null)
			{
				ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BODY_HTML);
				ExtendedPropertyType eXRTFPresent = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_RTF_IN_SYNC);
				// The RTF view is used only when both extended properties exist and the in-sync
				// flag parses as true. Otherwise the plain body view is built. Convert.ToBoolean
				// throws on text other than true or false, and the catch turns that into
				// EswException.
				if (eXProp != null && eXRTFPresent != null && Convert.ToBoolean((string)eXRTFPresent.Item))
				{
					byte[] data = Convert.FromBase64String((string)eXProp.Item);
					Data rtfData = new Data();
					// The property value is base64 text. It is decoded, LZFu-decompressed, and
					// re-encoded as base64 so the view still carries a string.
					rtfData.StringValue = Convert.ToBase64String(LZFu.decode(data));
					rtfData.Type = ViewMode.RTFBODY;
					rtfData.Caption = @"@@RtfBodyPreviewMsg@@";
					retInfo.Description.TypeView |= (int)rtfData.Type;
					retInfo.Views.Add(rtfData);
				}
				else
				{
					Data bodyData = new Data();
					// Text bodies become TEXTBODY and HTML bodies HTMLBODY; any other body type
					// gets DEFAULT but the HTML caption.
					bodyData.Type = GetViewModeByBodyType(item.Body.BodyType1);
					bodyData.Caption = (bodyData.Type == ViewMode.TEXTBODY) ? "@@PlainTextPreviewMsg@@" : "@@HtmlBodyPreviewMsg@@";
					// A body without a value adds no view and no flag.
					if (item.Body.Value != null)
					{
						bodyData.StringValue = ESWUtils.ReplaceImgLinks(item.Body.Value, attachList);
						retInfo.Description.TypeView |= (int)bodyData.Type;
						retInfo.Views.Add(bodyData);
					}
				}
			}

			// Item classes containing ".NDR" get an extra empty plain-text view, so the viewer
			// still has a text tab for such reports.
			if (item.ItemClass.Contains(@".NDR"))
			{
				Data bodyData = new Data();
				bodyData.Type = ViewMode.TEXTBODY;
				bodyData.Caption = @"@@PlainTextPreviewMsg@@";
				bodyData.StringValue = @"";
				retInfo.Description.TypeView |= (int)bodyData.Type;
				retInfo.Views.Add(bodyData);
			}
			//props view
			{
				// The property table is added to every preview, after the other views.
				Data propsData = new Data();
				propsData.Type = ViewMode.PROPERTIES;
				propsData.Caption = @"@@PropertiesPreviewMsg@@";
				propsData.Table.Columns.Add(@"@@PropertyPreviewMsg@@");
				propsData.Table.Columns.Add(@"@@ValuePreviewMsg@@");
				propsData.Table.Data = GetAllProperties(item);
				retInfo.Description.TypeView |= (int)propsData.Type;
				retInfo.Views.Add(propsData);
			}
			return retInfo;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public DataInfo GetDataNode(ObjId obj)
	{
		try
		{
			{
				// Builds an HTML info panel for a folder, mailbox or server node. Folders show how
				// many subfolders they have; root nodes show server version and host, plus account
				// details for a mailbox node.
				string strData1 = "";
				DataInfo retInfo = new DataInfo();
				retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
				ESMailboxManager mailbox = null;
				EntityInfo entInBase = new EntityInfo();
				Data dataToRet = new Data();
				if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
				{
					return null;
				}

				// Folder nodes have Id different from RootId. Mailbox and server nodes both have
				// Id equal to RootId, since Connect gives the server node Id = RootId = server id
				// and resolves it to the mailbox entry.
				if (obj.RootId != obj.Id)
				{
					int cnt = entInBase.folderCnt;
					// The message is chosen by the cached folder count: 0 gives the no-items text,
					// 1 the singular text and anything else the plural text. A -1 (unknown) count
					// therefore shows as "-1" folders.
					if (cnt == 0)
					{
						strData1 = string.Format(@"@@H3Tag|{0}|@@NoItemsMsg@@",
							entInBase.name);
					}
					else if (cnt == 1)
					{
						strData1 = string.Format(@"@@H3Tag|{0}|@@SelectFolderMsg|1|@@",
							entInBase.name);
					}
					else
					{
						strData1 = string.Format(@"@@H3Tag|{0}|@@SelectFoldersMsg|{1}|@@",
							entInBase.name, cnt);
					}
					dataToRet.StringValue = strData1;
					dataToRet.Caption = @"@@FolderInfoPreviewMsg@@";
				}
				else
				{
					dataToRet.StringValue = String.Format("Server version: {0}<br/>Host: {1}<br/>",
						mailbox.ServerVersion, mailbox.Domain);
					// Parent.Id 0 marks the server node, so only a mailbox node gets the username
					// and mailbox lines.
					if (obj.Parent.Id != 0)
					{
						if (String.IsNullOrEmpty(mailbox.Smtp))
						{
	                    	dataToRet.StringValue += String.Format(@"Username: ""{0}""<br/>", mailbox.Username);
	                    	dataToRet.StringValue += String.Format(@"Mailbox: {0}<br/>", mailbox.GetPrimarySMTP());
						}
						else
						{
	                    	dataToRet.StringValue += String.Format(@"Username: ""{0}""(using Impersonation)<br/>", mailbox.Username);
	                   	 	dataToRet.StringValue += String.Format(@"Mailbox: {0} <br/>", mailbox.Smtp, mailbox.Username);
						}
						dataToRet.Caption = @"@@MailboxInfoPreviewMsg@@";
					}
					else
					{
						dataToRet.Caption = @"@@TabPagesNames/ServerInfo@@";
					}
				}
				dataToRet.Type = ViewMode.HTMLBODY;
				retInfo.Views.Add(dataToRet);
				return retInfo;
			}
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public bool IsOriginal(ObjId id,string inXML)
	{
		// Unknown ObjIds give false; otherwise the mailbox manager decides whether the XML matches
		// this mailbox.
		ESMailboxManager mailbox = null;
		EntityInfo entInFolder = new EntityInfo();
		ItemInfo retInfo = new ItemInfo();
		retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
		if (!GetInfoByObjId(id.EWSid, ref mailbox, ref entInFolder))
		{
			return false;
		}
		return mailbox.IsOriginal(inXML);

	}

	public ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false)
	{
		try
		{
			// Dumps the incoming XML only when "dumpxml" was passed at construction.
			if (bDumpXML) { Logger.WriteInputXML(inXml);}
			// Normal creation in a mailbox root is refused. Export to original is exempt because
			// the target path then comes from the XML, not from objFolder.
			if (objFolder.Id == objFolder.RootId && !bExportToOriginal)
			{
				throw new EswExportToMailboxRootException(@"Can not create item in root folder");
			}
			ObjId id = null;
			ItemType retItem = null;
			ESMailboxManager mailbox = null;
			string path = null;
			EntityInfo entInFolder = new EntityInfo();
			ItemInfo retInfo = new ItemInfo();
			retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
			if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entInFolder))
			{
				return null;
			}
			// In export mode, CreateItemPath builds the folder path described in the XML and
			// returns where to create the item. Otherwise the item goes into the folder the ObjId
			// names.
			path = bExportToOriginal ? mailbox.CreateItemPath(inXml) : entInFolder.ID.EWSid;
			// The last argument is true only for normal creation and false in export mode.
			retItem = mailbox.CreateNewItem(inXml, path, bCheckSid, (bExportToOriginal==false));
			if (retItem == null)
			{
				return null;
			}
			// In export mode an empty ItemInfo is returned and nothing is registered, so the new
			// item gets no ObjId and the folder count is not changed.
			if (bExportToOriginal)
			{
				return retInfo;
			}

			// The parent's item count is raised and the new item registered inside one lock, so a
			// concurrent GetItemsCnt sees either both changes or neither.
			lock (csIdTableLock)
			{
				entInFolder.itemCnt++;
				UpdateEntityInfo(entInFolder);
				lock (csIdCount)
				{
					++idCount;
					id = AddObjectToIdTable(idCount, objFolder.Id, objFolder.RootId, retItem.ItemId.Id, retItem.Subject);
				}
			}

			retInfo.Description.Type = (uint)NodeType.EXCH_MESSAGE;
			retInfo.Description.obj_id = id;
			retInfo.Description.Parent = objFolder;
			retInfo.Description.RootId = objFolder.RootId;
			retInfo.Description.Alias = GetAliasByType(retItem.ItemClass);
			retInfo.Data = FillDataItemInfo(retItem, mailbox);
			retInfo.Name = !string.IsNullOrEmpty(retItem.Subject) ? retItem.Subject : @"No subject";
			return retInfo;
		}
		catch (EswException e)
		{
			Logger.WriteError(e, inXml);
			// The XML is logged up to just after the first closing Subject tag, whose length is
			// 10. If there is no such tag, IndexOf gives -1 and the cut falls at 9.
			Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
			throw;
		}
		catch (Exception e)
		{
			Logger.WriteError(e, inXml);
			Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
			throw new EswException(e.Message, e);
		}
	}

	/// <summary>
	/// For Export2Original: Create folder structure before creating an item.
	/// </summary>
	/// <param name="objMailbox">mailbox ObjId where create folders structure</param>
	/// <param name="inXML">strucure of folders in mailbox</param>
	public void CreateFolderOriginal(ObjId objMailbox, string inXML)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInFolder = new EntityInfo();
			ItemInfo retInfo = new ItemInfo();
			retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
			// The lookup uses only the mailbox ObjId; the XML, not the ObjId, decides which
			// folders are made.
			if (!GetInfoByObjId(objMailbox.EWSid, ref mailbox, ref entInFolder))
			{
				throw new EswException("CreateFolderOriginal(): can`t find mailbox by objID");
			}
            // The path CreateItemPath returns is not used here; the call is made for the folders
            // it creates.
            mailbox.CreateItemPath(inXML);
		}
		catch (EswException e)
		{
			Logger.WriteLine(e.Message);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteLine(e.Message);
			throw new EswException(e.Message, e);
		}

	}

	public NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconId = IconID.TREE_IMAGE_EMAIL)
	{
		try
		{
			// An empty or null name returns null before any server call.
			if (String.IsNullOrEmpty(folderName))
			{
				return null;
			}
			ObjId idFolder;
			ESMailboxManager mailbox = null;
			idFolder = new ObjId();
			ObjId idNewObj;
			// The lock covers the server call too, so concurrent folder creations under this
			// wrapper run one at a time.
			lock (csIdTableLock)
			{
				EntityInfo entInBase = new EntityInfo();
				if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entInBase))
				{
					return null;
				}

				string typeFold = GetFolderTypeByID(iconId);
				// folderName is passed by ref, so the node and the idTable entry below carry
				// whatever name the manager leaves in it. The folder class comes from the icon;
				// for example, TREE_IMAGE_CALENDAR gives "IPF.Appointment".
				string idNewFolderWS = mailbox.CreateFolder(entInBase.ID.EWSid, ref folderName, typeFold);
				if (String.IsNullOrEmpty(idNewFolderWS))
				{
					return null;
				}
				entInBase.folderCnt++;
				UpdateEntityInfo(entInBase);
				lock (csIdCount)
				{
					const uint type = (uint)NodeType.EXCH_FOLDER;
					// The new folder gets the next id with the caller's folder as parent and the
					// parent entry's root. Its counts start at 0, and its type is EXCH_FOLDER.
					idNewObj = AddObjectToIdTable(++idCount, objFolder.Id, entInBase.ID.RootId, idNewFolderWS, folderName, type: type);
				}
			}

			NodeInfo retInfo = new NodeInfo();
			retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
			retInfo.Description.DataState = DataState.DATA_LOADED;
			retInfo.Description.obj_id = idNewObj;
			retInfo.Description.Parent = objFolder;
			retInfo.Description.RootId = idNewObj.RootId;
			retInfo.Description.Alias = @"Folder";
			retInfo.CountType = SubView.DIRECT_LIST;
			retInfo.ListMode = ListMode.CURDIR;
			retInfo.IconId = (int)iconId;
			retInfo.Type = (uint)NodeType.EXCH_FOLDER;
			retInfo.Name = folderName;
			retInfo.Description.base_id.Id = idNewObj.RootId;
			return retInfo;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public bool DeleteItem(ObjId objItem)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInBase = new EntityInfo();
			// Deletes on the server first and then lowers the parent's cached item count. The
			// parent is found by scanning idTable for the numeric id in objItem.Parent; First
			// throws when no entry has it, and the catch reports that as EswException after the
			// server delete has already happened.
			if (!GetInfoByObjId(objItem.EWSid, ref mailbox, ref entInBase))
			{
				return false;
			}
			if (!mailbox.DeleteItem(entInBase.ID.EWSid))
			{
				return false;
			}
			// get parent folder, by the numeric id the handed-out ObjIds carry
			if (!GetInfoByObjId(idTable.Values.First(e => e.ID.Id == objItem.Parent.Id).ID.EWSid, ref mailbox, ref entInBase))
			{
				return false;
			}
			// The item's own idTable entry is not removed, so its EWS id stays registered after
			// deletion.
			lock (csIdTableLock)
			{
				entInBase.itemCnt--;
				UpdateEntityInfo(entInBase);
			}
			return true;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public bool DeleteFolder(ObjId objFolder)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInBase = new EntityInfo();
			// Same sequence as DeleteItem, lowering the parent's folder count instead; the deleted
			// folder's own entry and those of its children stay in idTable.
			if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entInBase))
			{
				return false;
			}
			if (!mailbox.DeleteFolder(entInBase.ID.EWSid))
			{
				return false;
			}
			// get parent folder, by the numeric id the handed-out ObjIds carry
			if (!GetInfoByObjId(idTable.Values.First(e => e.ID.Id == objFolder.Parent.Id).ID.EWSid, ref mailbox, ref entInBase))
			{
				return false;
			}
			lock (csIdTableLock)
			{
				entInBase.folderCnt--;
				UpdateEntityInfo(entInBase);
			}
			return true;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public bool RenameFolder(ObjId objFolder, string newName)
	{
		try
		{
			ESMailboxManager mailbox = null;
			EntityInfo entInBase = new EntityInfo();
			if (!GetInfoByObjId(objFolder.EWSid, ref mailbox, ref entInBase))
			{
				return false;
			}
			// A false result from the server leaves the cached name unchanged.
			if (!mailbox.RenameFolder(entInBase.ID.EWSid, newName))
			{
				return false;
			}
			// The cached name is updated without csIdTableLock, unlike the counter updates
			// elsewhere.
			entInBase.name = newName;
			UpdateEntityInfo(entInBase);
			return true;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			// Non-Esw failures here become EswInternalException rather than plain EswException.
			throw new EswInternalException(e.Message, e);
		}
	}

	public string CreateItemXml(ObjId objItem)
	{
		try
		{
			ESMailboxManager mailbox = null;
			string idSer = null;
			EntityInfo entInBase = new EntityInfo();

			if (!GetInfoByObjId(objItem.EWSid, ref mailbox, ref entInBase))
			{
				return null;
			}
			// The manager serializes the item identified by its EWS id; unknown ObjIds give null.
			idSer = entInBase.ID.EWSid;

			// create xml
			string outXML;
			outXML = mailbox.CreateItemXml(idSer);
			return outXML;
		}
		catch (EswException e)
		{
			Logger.WriteError(e);
			throw;
		}
        catch (Exception e)
		{
			Logger.WriteError(e);
			throw new EswException(e.Message, e);
		}
	}

	public void SetLocalTimeZone(bool flag)
	{
		// Affects only later calls: list dates in FillDataItemInfo and date rows in the property
		// tables.
		isLocalTimeZone = flag;
	}

#region service

	/// <summary>
	/// Shared counter for every numeric id. It starts at 0 and is always pre-incremented, so the
	/// first id issued is 1 and 0 stays free to mark the server node's parent.
	/// </summary>
	private UInt64 idCount
	{
		get;
		set;
	}

	private bool bShowSystemFolders
	{
		get;
		set;
	}

	private bool isLocalTimeZone
	{
		get;
		set;
	}

	private bool bDumpXML
	{
		get;
		set;
	}


	/// <summary>
	/// Handler for a manager's folder-created notification. It registers the folder under its
	/// parent and raises OnFolderCreate. Nothing is registered when no one listens, and a parent
	/// that is not in idTable drops the notification silently.
	/// </summary>
	void FolderCreationEvent(object obj, ESMailboxManager.FolderCreateEventArgs folder)
	{
		Logger.WriteLine("FolderCreationEvent");

		if (OnFolderCreate == null)
		{
			Logger.WriteLine("OnFolderCreate == null");
			return;
		}

		ESMailboxManager mailbox = null;
		ObjId id = new ObjId();
		EntityInfo entInBase = new EntityInfo();
		NodeInfo retInfo;

		lock (csIdTableLock)
		{
			// The parent is matched by its EWS id as reported by the manager, so folders whose
			// parent was never listed or created here are ignored.
			if (!GetInfoByObjId(folder.ParentID, ref mailbox, ref entInBase))
			{
				return;
			}
			entInBase.folderCnt++;
			UpdateEntityInfo(entInBase);
			lock (csIdCount)
			{
				// The new folder's counts start at 0 and its type stays EXCH_NONE, unlike folders
				// added by CreateFolder.
				id = AddObjectToIdTable(++idCount, entInBase.ID.Id, entInBase.ID.RootId, folder.ID, folder.Name);
			}
		}

		retInfo = new NodeInfo();
		retInfo.ObjectSource = ObjectSourcesTypes.TYPE_EWS;
		retInfo.Description.DataState = DataState.DATA_LOADED;
		retInfo.Description.obj_id = id;
		retInfo.Description.Parent = entInBase.ID;
		retInfo.Description.RootId = id.RootId;
		retInfo.Description.Alias = @"Folder";
		retInfo.CountType = SubView.DIRECT_LIST;
		retInfo.ListMode = ListMode.CURDIR;
		retInfo.IconId = (int)GetIconByType(folder.Type);
		retInfo.Type = (uint)NodeType.EXCH_FOLDER;
		retInfo.Name = folder.Name;
		retInfo.Description.base_id.Id = id.RootId;

		OnFolderCreate(this, new FolderCreateEventArgs(retInfo));
	}

	private ObjId AddObjectToIdTable(EntityInfo ent)
	{
		// Inserts an entry keyed by its EWS id. For a key that already exists, the stored ObjId is
		// put back into the new entry before it replaces the old one, so numeric ids never change
		// for the same EWS id. For example, re-adding a folder with a freshly issued id 42 while
		// id 17 is stored keeps 17, and id 42 is simply never used.
		EntityInfo retEnt;
		if (!idTable.TryGetValue(ent.ID.EWSid, out retEnt))
		{
			idTable.Add(ent.ID.EWSid, ent);
		}
		else
		{
			ent.ID = retEnt.ID; // restore
			UpdateEntityInfo(ent);
		}
		return ent.ID;
	}

	private ObjId AddObjectToIdTable(UInt64 idObj, UInt64 idParent, UInt64 idMailbox, string idEWS, string name,
		int cntItem = 0, int cntFolder = 0, uint type = (uint)NodeType.EXCH_NONE)
	{
		// Convenience overload that builds the EntityInfo in place; the counts default to 0 and
		// the type to EXCH_NONE.
		return AddObjectToIdTable(new EntityInfo(idObj, idParent, idMailbox, idEWS, name, cntItem, cntFolder, type));
	}

	/// <summary>
	/// Set mailbox Manager by specified idObj
	/// </summary>
	private bool SetMailboxByObjId(string idObj, ESMailboxManager outMailbox)
	{
		// Replaces the manager for the mailbox owning the entry keyed by idObj, and returns false
		// when no such entry exists.
		try
		{
			if (idTable.ContainsKey(idObj))
			{
				EntityInfo entInBase = idTable[idObj];
				// Indexer assignment replaces an existing manager and adds one when the key is
				// missing.
				mapIdMailbox[entInBase.ID.RootId] = outMailbox;
				return true;
			}
			return false;
		}
		catch (KeyNotFoundException)
		{
			return false;
		}
	}

	/// <summary>
	/// Get mailbox Manager and EntityInfo by specified idObj
	/// </summary>
	private bool GetInfoByObjId(string idObj, ref ESMailboxManager outMailbox, ref EntityInfo entInfo)
	{
		// Resolves an EWS id in two steps: idTable gives the entry, and the entry's RootId gives
		// the manager. entInfo is overwritten as soon as the first step succeeds, even when the
		// second step then returns false.
		try
		{
			if (idTable.ContainsKey(idObj))
			{
				entInfo = idTable[idObj];
			}
			else
			{
				return false;
			}
			if (mapIdMailbox.ContainsKey(entInfo.ID.RootId))
			{
				outMailbox = mapIdMailbox[entInfo.ID.RootId];
			}
			else
			{
				return false;
			}
		}
		catch (KeyNotFoundException)
		{
			return false;
		}
		return true;
	}

	private bool GetMailboxByGuid(string guid, ref ESMailboxManager outMailbox)
	{
		try
		{
			// Fails with false when either the GUID or the mailbox id it maps to is missing.
			UInt64 idMailbox = mapGuidMailboxId[guid];
			outMailbox = mapIdMailbox[idMailbox];
		}
		catch (KeyNotFoundException)
		{
			return false;
		}
		return true;
	}


	/// <summary>
	/// Update EntityInfo by specified key
	/// </summary>
	private bool UpdateEntityInfo(EntityInfo entInfo)
	{
		try
		{
			// Assignment through the indexer adds the entry when the key is missing and replaces
			// it otherwise, so counter changes made on an EntityInfo become visible only once it
			// is stored here.
			idTable[entInfo.ID.EWSid] = entInfo;
		}
		catch (KeyNotFoundException)
		{
			return false;
		}
		return true;
	}

	private IconID GetIconByType(BaseFolderType folder)
	{
		// Exact type comparisons are used, so a subtype of one of these folder classes falls
		// through to the default icon.
		if (folder.GetType() == typeof(FolderType)) // all types are inherited from FolderType
		{
			return IconID.TREE_IMAGE_EMAIL;
		}
		if (folder.GetType() == typeof(CalendarFolderType))
		{
			return IconID.TREE_IMAGE_CALENDAR;
		}
		if (folder.GetType() == typeof(TasksFolderType))
		{
			return IconID.TREE_IMAGE_TASK;
		}
		if (folder.GetType() == typeof(ContactsFolderType))
		{
			return IconID.TREE_IMAGE_CONTACTS;
		}
		return IconID.TREE_IMAGE_DEFAULT_NODE;
	}

	private IconID GetIconByType(ItemType item)
	{
		// Same exact-type matching as the folder overload; an unlisted subtype gets the default
		// icon.
		if (item.GetType() == typeof(CalendarItemType))
		{
			return IconID.TREE_IMAGE_CALENDAR;
		}
		if (item.GetType() == typeof(MessageType))
		{
			return IconID.TREE_IMAGE_TEXT_USUAL;
		}
		if (item.GetType() == typeof(ContactItemType))
		{
			return IconID.TREE_IMAGE_CONTACTS;
		}
		if (item.GetType() == typeof(TaskType))
		{
			return IconID.TREE_IMAGE_TASK;
		}
		return IconID.TREE_IMAGE_DEFAULT_NODE;
	}

	private IconID GetIconByType(string type)
	{
		// Maps an item or folder class string by substring checks in a fixed order, so earlier
		// checks win. For example, "IPF.Note" hits ".Note" without "IPM" and gets the email icon;
		// "IPM.Note" gets the plain-message icon; "IPM.StickyNote" has no ".Note" and reaches the
		// StickyNote check.
		if (string.IsNullOrEmpty(type))
		{
			return IconID.TREE_IMAGE_DEFAULT_NODE;
		}
		if (type == @"IPF") // folder
		{
			return IconID.TREE_IMAGE_FOLDER;
		}
		if (type.Contains(@".Note"))
		{
			if (type.IndexOf(@"IPM") < 0)
			{
				return IconID.TREE_IMAGE_EMAIL;
			}
			return IconID.TREE_IMAGE_TEXT_USUAL;
		}
		if (type.Contains(@"Appointment") || type.Contains(@"Schedule")/*meeting request*/)
		{
			return IconID.TREE_IMAGE_CALENDAR;
		}
		if (type.Contains(@"Contact"))
		{
			return IconID.TREE_IMAGE_CONTACTS;
		}
		if (type.Contains(@"StickyNote"))
		{
			return IconID.TREE_IMAGE_NOTE;
		}
		if (type.Contains(@"Task"))
		{
			return IconID.TREE_IMAGE_TASK;
		}
		if (type.Contains(@"Journal") || type.Contains(@"Activity"))
		{
			return IconID.TREE_IMAGE_JOURNAL;
		}
		if (type.Contains(@"DistList"))
		{
			return IconID.TREE_IMAGE_GROUP;
		}
		if (type.Contains(@"Rss"))
		{
			return IconID.TREE_IMAGE_RSS;
		}
		if (type.Contains(@"Post"))
		{
			return IconID.TREE_IMAGE_NEWSGROUP;
		}
		return IconID.TREE_IMAGE_DEFAULT_NODE;
	}

	private List<Field> FillDataItemInfo(ItemType item, ESMailboxManager mailbox)
	{
		// Builds the list-view row for an item in a fixed column order: type icon, attachment
		// flag, subject, sender, recipients, creation date.
		List<Field> retFields = new List<Field>(FLDCNT);
		Field fieldCol1 = new Field();
		fieldCol1.Name = @"@@Column1Msg@@";
		fieldCol1.Icon = (int)GetIconByType(item.ItemClass);
		fieldCol1.Type = 4; // Icon
		fieldCol1.ColumnMask.Add(4);
		retFields.Add(fieldCol1);

		Field fieldCol6 = new Field();
		fieldCol6.Name = @"@@Column6Msg@@";
		fieldCol6.ColumnMask.Add(4);
		fieldCol6.Type = 16; // IconFlag
		// The attachment flag from the extended property overrides the item's HasAttachments
		// value. bool.Parse throws on text other than true or false, which the calling method
		// wraps as EswException.
		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_HASATTACH);
		if (eXProp != null)
		{
			item.HasAttachments = bool.Parse((string)eXProp.Item);
		}
		if (item.HasAttachments)
		{
			fieldCol6.Icon = (int)IconID.TREE_IMAGE_ATTACHMENT;
		}

		retFields.Add(fieldCol6);

		Field fieldCol2 = new Field();
		fieldCol2.Name = @"@@Column2Msg@@";
		fieldCol2.Text = item.Subject;
		fieldCol2.ColumnMask.Add(1);
		fieldCol2.Type = 1; // Text
		retFields.Add(fieldCol2);

		Field fieldCol4 = new Field();
		fieldCol4.Name = @"@@Column4Msg@@";
		// Messages use the From mailbox name; other items, or messages without From, use the
		// sender-name extended property and leave the text unset when it is absent.
		if (item is MessageType && ((MessageType)item).From != null)
		{
			fieldCol4.Text = ((MessageType)item).From.Item.Name;
		}
		else
		{
			eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_SENDER_NAME);
			if (eXProp != null)
			{
				fieldCol4.Text = (string)eXProp.Item;
			}
		}
		fieldCol4.ColumnMask.Add(1);
		fieldCol4.Type = 1; // Text
		retFields.Add(fieldCol4);

		Field fieldCol5 = new Field();
		fieldCol5.Name = @"@@Column5Msg@@";
		fieldCol5.Text = item.DisplayTo;
		fieldCol5.ColumnMask.Add(1);
		fieldCol5.Type = 1; // Text
		retFields.Add(fieldCol5);

		Field fieldCol7 = new Field();
		fieldCol7.Name = @"@@Column7Msg@@";
		fieldCol7.ColumnMask.Add((int)FieldFlags.CF_ALIGNRIGHT);
		fieldCol7.ColumnMask.Add((int)FieldFlags.CF_SORT_ASC);
		fieldCol7.Type = 9; // Date
		// Text and Time use the same choice between the local conversion and the value as
		// received.
		fieldCol7.Text = isLocalTimeZone ? item.DateTimeCreated.ToLocalTime().ToString() : item.DateTimeCreated.ToString();
		fieldCol7.Time = isLocalTimeZone ? item.DateTimeCreated.ToLocalTime() : item.DateTimeCreated;
		retFields.Add(fieldCol7);

		return retFields;
	}

	private int GetItemsCntHard(ObjId obj)
	{
		ESMailboxManager mailbox = null;
		EntityInfo entInBase = new EntityInfo();
		// Counts by asking the server, used when the cached count is unknown; unknown ObjIds give
		// 0.
		if (!GetInfoByObjId(obj.EWSid, ref mailbox, ref entInBase))
		{
			return 0;
		}
		return mailbox.GetItemsCntHard(entInBase.ID.EWSid);
	}

	private string GetAliasByType(string type)
	{
		// Exact class matches, except "IPM.Schedule", which matches as a substring so meeting
		// variants count as appointments. Anything else, such as "IPM.Note.SMIME", gets the
		// message alias.
		if (string.IsNullOrEmpty(type))
		{
			return @"&Message";
		}
		if (type == @"IPM.Note")
		{
			return @"&Message";
		}
		if (type == @"IPM.Appointment" || type.Contains(@"IPM.Schedule"))
		{
			return @"Appo&intment";
		}
		if (type == @"IPM.Contact")
		{
			return @"Co&ntact";
		}
		if (type == @"IPM.StickyNote")
		{
			return @"Stic&ky note";
		}
		if (type == @"IPM.Task")
		{
			return @"&Task";
		}
		return @"&Message";
	}

	private ViewMode GetViewModeByBodyType(BodyTypeType bodyType)
	{
		// Body types other than Text and HTML map to DEFAULT.
		switch (bodyType)
		{
			case BodyTypeType.Text:
				return ViewMode.TEXTBODY;
			case BodyTypeType.HTML:
				return ViewMode.HTMLBODY;
		}
		return ViewMode.DEFAULT;
	}

	private void AddRowToPropTable(ref List<List<string>> strTable, string propName, object value)
	{
		// Null values add no row. Booleans become Yes/No, dates are formatted as "dd MMM, yyyy
		// HH:mm:ss" in local time or in UTC with a " GMT" suffix, and any other value uses
		// ToString.
		if (value == null) return;

		if (value is bool)
		{
			AddRowToPropTable(ref strTable, new[] { propName, ((bool)value ? @"Yes" : @"No") });
		}
		else if (value is DateTime)
		{
			AddRowToPropTable(ref strTable, new[]
			{
				propName,
				isLocalTimeZone
					? String.Format("{0:dd MMM, yyyy HH:mm:ss}", ((DateTime)value).ToLocalTime())
					: String.Format("{0:dd MMM, yyyy HH:mm:ss} GMT", ((DateTime)value).ToUniversalTime())
			});
		}
		else
		{
			AddRowToPropTable(ref strTable, new[] { propName, value.ToString() });
		}
	}

	private void AddRowToPropTable(ref List<List<string>> strTable, string[] strVals)
	{
		// Callers always pass a name and a value; both [0] and [1] are read below.
		var strRow = new List<string>();
		foreach (var str in strVals)
		{
			strRow.Add(str);
		}
		var isExist =
			strTable.Exists(
				s => { return s[0] == strRow[0] && s[1] == strRow[1]; });
		// A row is skipped when its value is empty or when an identical name and value pair is
		// already present. The same name with a different value is kept, so "From" can appear
		// twice when two sources disagree.
		if (!isExist && !String.IsNullOrEmpty(strRow[1]))
		{
			strTable.Add(strRow);
		}
	}

	private string GetFolderTypeByID(IconID iconID)
	{
		// Every icon that has no case here, such as RSS or default node, gets the "IPF.Note" mail
		// folder class.
		string strType = @"IPF.";
		switch (iconID)
		{
			case IconID.TREE_IMAGE_EMAIL:
			case IconID.TREE_IMAGE_TEXT_USUAL:
				strType += @"Note";
				break;
			case IconID.TREE_IMAGE_CALENDAR:
				strType += @"Appointment";
				break;
			case IconID.TREE_IMAGE_CONTACTS:
				strType += @"Contact";
				break;
			case IconID.TREE_IMAGE_NOTE:
				strType += @"StickyNote";
				break;
			case IconID.TREE_IMAGE_TASK:
				strType += @"Task";
				break;
			case IconID.TREE_IMAGE_JOURNAL:
				strType += @"Journal";
				break;
			default:
				strType += @"Note";
				break;
		}
		return strType;
	}

	private ConnectionParameters GetConnectionParametersForPublicFolder()
	{
		Logger.WriteLine("*Getting connection parameters for PublicFolder*");
		// Public-folder access always uses the current Windows credentials and no impersonation,
		// and the domain comes from GetCAS. When there is no client-access server, or an exception
		// occurs, IsConnected is set to false and the object is still returned.
		ConnectionParameters pars = new ConnectionParameters();
		try
		{
			pars.guid = Diagnostics.PF_GUID;
			pars.IsPublicFolder = true;
			pars.bUseDefaultCredentials = true;
			pars.bUseImpersonation = false;

			string cas = GetCAS();
			if (!String.IsNullOrEmpty(cas))
			{
				pars.domain = cas;
			}
			else
			{
				pars.IsConnected = false;
			}
		}
		catch (Exception e)
		{
			Logger.WriteError(e);
			pars.IsConnected = false;
		}

		return pars;
	}

	private void GetCalendarProperties(ref List<List<string>> strTable, CalendarItemType item)
	{
		// Calendar items get these rows instead of GetItemProperties' rows, since
		// GetSpecialProperties calls only one helper per item type.
		AddRowToPropTable(ref strTable, @"Start", item.Start);
		AddRowToPropTable(ref strTable, @"End", item.End);
		AddRowToPropTable(ref strTable, @"Duration", item.Duration);
		AddRowToPropTable(ref strTable, @"ConferenceType", item.ConferenceType);
		AddRowToPropTable(ref strTable, @"Recurring", item.IsRecurring);
		AddRowToPropTable(ref strTable, @"IsAllDayEvent", item.IsAllDayEvent);
		if (item.ReminderDueBySpecified)
		{
			AddRowToPropTable(ref strTable, @"RemindDueBy", item.ReminderDueBy);
		}
		AddRowToPropTable(ref strTable, @"RemindMinutesBefore", item.ReminderMinutesBeforeStart);
		AddRowToPropTable(ref strTable, @"TimeZone", item.TimeZone);
		AddRowToPropTable(ref strTable, @"Location", item.Location);
		AddRowToPropTable(ref strTable, @"BusyStatus", item.LegacyFreeBusyStatus.ToString());
		AddRowToPropTable(ref strTable, @"ResponseRequested", item.IsResponseRequested);
		AddRowToPropTable(ref strTable, @"ReminderSet", item.ReminderIsSet);

		// Attendee lists come before display strings. An empty required list falls back to
		// DisplayTo, and an empty optional list to DisplayCc; resources are listed under Bcc with
		// no fallback.
		var strTo = GetMimeList(item.RequiredAttendees);
		if (string.IsNullOrEmpty(strTo))
		{
			strTo = item.DisplayTo;
		}
		AddRowToPropTable(ref strTable, new string[] { @"MIME To", strTo });

		var strCc = GetMimeList(item.OptionalAttendees);
		if (string.IsNullOrEmpty(strCc))
		{
			strCc = item.DisplayCc;
		}
		AddRowToPropTable(ref strTable, new string[] { @"MIME Cc", strCc });

		var strBcc = GetMimeList(item.Resources);
		AddRowToPropTable(ref strTable, new string[] { "MIME Bcc", strBcc });

		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_APPT_START_WHOLE);
		if (eXProp != null)
		{
			// Extended date properties arrive as strings and go through DateTime.Parse with the
			// current culture; unparsable text throws and fails the whole preview.
			AddRowToPropTable(ref strTable, @"AppointmentStartWhole", DateTime.Parse((string)eXProp.Item));
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_APPT_END_WHOLE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"AppointmentEndWhole", DateTime.Parse((string)eXProp.Item));
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_CLIP_START);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ClipStart", DateTime.Parse((string)eXProp.Item));
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_CLIP_END);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ClipEnd", DateTime.Parse((string)eXProp.Item));
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_APPT_STATE_FLAGS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"AppointmentStateFlags", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_APPT_COLOR);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"AppointmentColor", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_AUTO_START_CHECK);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"AutoStartCheck", bool.Parse((string)eXProp.Item));
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_RESPONSE_STATUS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ResponseStatus", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_OUTLOOK_CURRENT_VERSION);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"IntendedBusyStatus", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_DIRECTORY);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Directory", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_REMINDER_OVERRIDE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReminderOverride", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_RECURRING);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"RecurrenceType", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_SENDER_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"From", (string)eXProp.Item);
		}

		// Each attendee's address is followed by "; ", including the last one.
		if (item.RequiredAttendees != null)
		{
			var strAtt = "";
			foreach (var att in item.RequiredAttendees)
			{
				strAtt += att.Mailbox.EmailAddress + "; ";
			}
			AddRowToPropTable(ref strTable, new string[] { @"RequiredAttendees", strAtt });
		}
	}

	private void GetContactProperties(ref List<List<string>> strTable, ContactItemType item)
	{
		// Contact items get these rows in this order. Several labels, such as Initials, MiddleName
		// and Nickname, can be added twice from different sources, and both rows stay only when
		// their values differ.
		int indStrTable = 1;

		AddRowToPropTable(ref strTable, @"AssistantName", (string)item.AssistantName);
		if (item.BirthdaySpecified)
		{
			AddRowToPropTable(ref strTable, @"Birthday", item.Birthday);
		}
		if (item.BlockStatusSpecified)
		{
			AddRowToPropTable(ref strTable, @"BlockStatus", item.BlockStatus);
		}
		AddRowToPropTable(ref strTable, @"BusinessHomePage", (string)item.BusinessHomePage);
		string strVal = "";
		if (item.Categories != null)
		{
			strVal = "";
			// Lists are joined with ", " and the trailing separator is trimmed; for example,
			// categories "a" and "b" give "a, b".
			foreach (string s in item.Categories)
			{
				strVal += s + ", ";
			}
			strVal = strVal.TrimEnd(',', ' ');
			AddRowToPropTable(ref strTable, @"Categories", strVal);
		}
		if (item.Children != null)
		{
			strVal = "";
			foreach (string s in item.Children)
			{
				strVal += s + ", ";
			}
			strVal = strVal.TrimEnd(',', ' ');
			AddRowToPropTable(ref strTable, @"Children", strVal);
		}
		if (item.Companies != null)
		{
			strVal = "";
			foreach (string s in item.Companies)
			{
				strVal += s + ", ";
			}
			strVal = strVal.TrimEnd(',', ' ');
			AddRowToPropTable(ref strTable, @"Companies", strVal);
		}
		AddRowToPropTable(ref strTable, @"CompanyName", (string)item.CompanyName);
		if (item.CompleteName != null)
		{
			AddRowToPropTable(ref strTable, @"FirstName", (string)item.CompleteName.FirstName);
			AddRowToPropTable(ref strTable, @"FullName", (string)item.CompleteName.FullName);
			AddRowToPropTable(ref strTable, @"Initials", (string)item.CompleteName.Initials);
			AddRowToPropTable(ref strTable, @"LastName", (string)item.CompleteName.LastName);
			AddRowToPropTable(ref strTable, @"MiddleName", (string)item.CompleteName.MiddleName);
			AddRowToPropTable(ref strTable, @"Nickname", (string)item.CompleteName.Nickname);
			AddRowToPropTable(ref strTable, @"Suffix", (string)item.CompleteName.Suffix);
			AddRowToPropTable(ref strTable, @"Title", (string)item.CompleteName.Title);
			AddRowToPropTable(ref strTable, @"YomiFirstName", (string)item.CompleteName.YomiFirstName);
			AddRowToPropTable(ref strTable, @"YomiLastName", (string)item.CompleteName.YomiLastName);
		}
		if (item.ContactSourceSpecified)
		{
			AddRowToPropTable(ref strTable, @"ContactSource", item.ContactSource);
		}
		if (item.DateTimeCreatedSpecified)
		{
			AddRowToPropTable(ref strTable, @"DateTimeCreated", item.DateTimeCreated);
		}
		if (item.DateTimeReceivedSpecified)
		{
			AddRowToPropTable(ref strTable, @"DateTimeReceived", item.DateTimeReceived);
		}
		if (item.DateTimeSentSpecified)
		{
			AddRowToPropTable(ref strTable, @"DateTimeSent", item.DateTimeSent);
		}
		AddRowToPropTable(ref strTable, @"Department", (string)item.Department);
		AddRowToPropTable(ref strTable, @"DisplayName", (string)item.DisplayName);
		AddRowToPropTable(ref strTable, @"DisplayTo", (string)item.DisplayTo);
		if (item.EmailAddresses != null)
		{
			indStrTable = 1;
			// Email entries are numbered from 1 in array order, so the second entry yields
			// EmailAddressName2, EmailAddressType2 and EmailAddress2.
			foreach (var ea in item.EmailAddresses)
			{
				AddRowToPropTable(ref strTable, @"EmailAddressName" + indStrTable,
					(string)ea.Name);
				AddRowToPropTable(ref strTable, @"EmailAddressType" + indStrTable,
					(string)ea.RoutingType);
				AddRowToPropTable(ref strTable, @"EmailAddress" + indStrTable,
					(string)ea.Value);
				indStrTable++;
			}
		}
		AddRowToPropTable(ref strTable, @"FileAs", (string)item.FileAs);
		AddRowToPropTable(ref strTable, @"Generation", (string)item.Generation);
		AddRowToPropTable(ref strTable, @"GivenName", (string)item.GivenName);
		if (item.HasBlockedImagesSpecified)
		{
			AddRowToPropTable(ref strTable, @"HasBlockedImages", item.HasBlockedImages);
		}
		if (item.HasPictureSpecified)
		{
			AddRowToPropTable(ref strTable, @"HasPicture", item.HasPicture);
		}
		if (item.ImAddresses != null)
		{
			foreach (var im in item.ImAddresses)
			{
				// Instant messaging and phone rows are labelled by the key's enum name, so each
				// key gives its own row.
				AddRowToPropTable(ref strTable, im.Key.ToString(),
					(string)im.Value);
			}
		}
		AddRowToPropTable(ref strTable, @"Initials", (string)item.Initials);
		AddRowToPropTable(ref strTable, @"InReplyTo", (string)item.InReplyTo);
		AddRowToPropTable(ref strTable, @"ItemClass", (string)item.ItemClass);
		AddRowToPropTable(ref strTable, @"JobTitle", (string)item.JobTitle);
		AddRowToPropTable(ref strTable, @"LastModifiedName", (string)item.LastModifiedName);
		if (item.LastModifiedTimeSpecified)
		{
			AddRowToPropTable(ref strTable, @"LastModifiedTime", item.LastModifiedTime);
		}
		AddRowToPropTable(ref strTable, @"Manager", (string)item.Manager);
		if (item.ManagerMailbox != null && item.ManagerMailbox.Item != null)
		{
			AddRowToPropTable(ref strTable, @"ManagerMailbox", (string)item.ManagerMailbox.Item.EmailAddress);
		}
		AddRowToPropTable(ref strTable, @"MiddleName", (string)item.MiddleName);
		AddRowToPropTable(ref strTable, @"Mileage", (string)item.Mileage);
		AddRowToPropTable(ref strTable, @"Nickname", (string)item.Nickname);
		AddRowToPropTable(ref strTable, @"Notes", (string)item.Notes);
		AddRowToPropTable(ref strTable, @"OfficeLocation", (string)item.OfficeLocation);
		if (item.PhoneNumbers != null)
		{
			foreach (var pn in item.PhoneNumbers)
			{
				AddRowToPropTable(ref strTable, pn.Key.ToString(),
					(string)pn.Value);
			}
		}
		AddRowToPropTable(ref strTable, @"PhoneticFirstName", (string)item.PhoneticFirstName);
		AddRowToPropTable(ref strTable, @"PhoneticFullName", (string)item.PhoneticFullName);
		AddRowToPropTable(ref strTable, @"PhoneticLastName", (string)item.PhoneticLastName);
		if (item.PhysicalAddresses != null)
		{
			indStrTable = 1;
			// Labels come from position, not from the address key: the first address is Business,
			// the second Home, and the third and any later ones Other.
			var currentKeyNumber = @"BusinessAddress";
			foreach (var pa in item.PhysicalAddresses)
			{
				if (indStrTable == 2)
				{
					currentKeyNumber = @"HomeAddress";
				}
				if (indStrTable == 3)
				{
					currentKeyNumber = @"OtherAddress";
				}
				AddRowToPropTable(ref strTable, currentKeyNumber + @"City", (string)pa.City);
				AddRowToPropTable(ref strTable, currentKeyNumber + @"CountryOrRegion",
					(string)pa.CountryOrRegion);
				AddRowToPropTable(ref strTable, currentKeyNumber + @"PostalCode", (string)pa.PostalCode);
				AddRowToPropTable(ref strTable, currentKeyNumber + @"State", (string)pa.State);
				AddRowToPropTable(ref strTable, currentKeyNumber + @"Street", (string)pa.Street);
				indStrTable++;
			}
		}
		AddRowToPropTable(ref strTable, @"PredictedActionReasons",
			item.PredictedActionReasons);
		if (item.PostalAddressIndexSpecified)
		{
			AddRowToPropTable(ref strTable, @"PostalAddressIndex", item.PostalAddressIndex);
		}
		AddRowToPropTable(ref strTable, @"Preview", (string)item.Preview);
		AddRowToPropTable(ref strTable, @"Profession", (string)item.Profession);
		if (item.ReminderDueBySpecified)
		{
			AddRowToPropTable(ref strTable, @"ReminderDueBy", item.ReminderDueBy);
		}
		if (item.ReminderIsSetSpecified)
		{
			AddRowToPropTable(ref strTable, @"ReminderIsSet", item.ReminderIsSet);
		}
		AddRowToPropTable(ref strTable, @"ReminderMinutesBeforeStart",
			(string)item.ReminderMinutesBeforeStart);
		if (item.ReminderNextTimeSpecified)
		{
			AddRowToPropTable(ref strTable, @"ReminderNextTime", item.ReminderNextTime);
		}
		if (item.RetentionDateSpecified)
		{
			AddRowToPropTable(ref strTable, @"RetentionDate", item.RetentionDate);
		}
		if (item.SizeSpecified)
		{
			AddRowToPropTable(ref strTable, @"Size", item.Size);
		}
		AddRowToPropTable(ref strTable, @"SpouseName", (string)item.SpouseName);
		AddRowToPropTable(ref strTable, @"Surname", (string)item.Surname);
		if (item.WeddingAnniversarySpecified)
		{
			AddRowToPropTable(ref strTable, @"Anniversary", item.WeddingAnniversary);
		}

		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ACCOUNT);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Account", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_REFERRED_BY);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"RefferedBy", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_PERSONAL_HOME_PAGE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"PersonalHomePage", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_LANGUAGE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Language", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_COMPUTER_NETWORK_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ComputerNetworkName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FLAG_STATUS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TodoItemFlags", eXProp.Item);
		}



		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_CITY);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressCity", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_COUNTRY);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressCountry", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_POST_OFFICE_BOX);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressPostOfficeBox", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_POSTAL_CODE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressPostalCode", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_STATE_OR_PROVINCE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressState", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_ADDRESS_STREET);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddressStreet", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_BUSINESS_HOME_PAGE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WebPageAddress", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ADDRESS_1);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email1EmailAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ORIGINAL_DISPLAY_NAME_1);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email1OriginalDisplayName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ADDRESS_2);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email2EmailAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ORIGINAL_DISPLAY_NAME_2);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email2OriginalDisplayName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ADDRESS_3);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email3EmailAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_EMAIL_ORIGINAL_DISPLAY_NAME_3);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email3OriginalDisplayName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FILE_UNDER);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"FileUnder", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_HOME_ADDRESS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"HomeAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_WORK_ADDRESS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"WorkAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_OTHER_ADDRESS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OtherAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FAX_1_ADDRTYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Fax1AddressType", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FAX_2_ADDRTYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Fax2AddressType", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FAX_3_ADDRTYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Fax3AddressType", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_AUTO_LOG);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"AutoLog", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_FREE_BUSY_LOCATION);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"FreeBusyLocation", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_INSTANT_MESSAGING_ADDRESS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"InstantMessagingAddress", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_MESSAGE_CODEPAGE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ContactCharacterSet", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ADDRTYPE_1);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email1DisplayName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ADDRTYPE_2);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email2DisplayName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ADDRTYPE_3);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Email3DisplayName", eXProp.Item);
		}
		for (int num = 1; num <= 4; num++) // UserField1-4
		{
			// The four user fields are read from four consecutive property ids starting at
			// PR_USER_X; num 3 reads PR_USER_X + 2.
			eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, ((int)PropIDDec.PR_USER_X + num - 1));
			if (eXProp != null)
			{
				AddRowToPropTable(ref strTable, @"UserField" + num, eXProp.Item);
			}
		}
		// The sender name is added last; AddRowToPropTable drops it only when an identical From
		// row already exists.
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_SENDER_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"From", eXProp.Item);
		}
	}

	private string GetMimeList(AttendeeType[] attendees)
	{
		// Formats attendees as a MIME-style list: each entry is the quoted name, then " <address>"
		// when an address exists, then "; ". Attendee Name with address e gives "\"Name\" <e>; ".
		// A null array gives "", which AddRowToPropTable then skips.
		if (attendees == null)
		{
			return "";
		}
		var str = "";
		foreach (var att in attendees)
		{
			str += "\"" + att.Mailbox.Name + "\"";
			if (!string.IsNullOrEmpty(att.Mailbox.EmailAddress))
			{
				str += " <" + att.Mailbox.EmailAddress + ">";
			}
			str += "; ";
		}
		return str;
	}

	private string GetMimeList(EmailAddressType[] recipients)
	{
		// Same format as the attendee overload, built from plain address records.
		if (recipients == null)
		{
			return "";
		}
		var str = "";
		foreach (var att in recipients)
		{
			str += "\"" + att.Name + "\"";
			if (!string.IsNullOrEmpty(att.EmailAddress))
			{
				str += " <" + att.EmailAddress + ">";
			}
			str += "; ";
		}
		return str;
	}

	private void GetItemProperties(ref List<List<string>> strTable, ItemType item)
	{

		// Messages take the sender and recipient lists from typed fields; other items get only the
		// sender-name property. The extended properties after this branch apply to every item that
		// reaches this helper.
		if (item is MessageType)
		{
			MessageType msg = item as MessageType;
			if (msg.Sender != null)
			{
				AddRowToPropTable(ref strTable, new[] { "From", msg.Sender.Item.Name });
			}
			AddRowToPropTable(ref strTable, new[] { "ConversationTopic", msg.ConversationTopic });

			string strTo = GetMimeList(msg.ToRecipients);
			AddRowToPropTable(ref strTable, new[] { @"MIME To", strTo });

			string strCc = GetMimeList(msg.CcRecipients);
			AddRowToPropTable(ref strTable, new[] { @"MIME Cc", strCc });

			string strBcc = GetMimeList(msg.BccRecipients);
			AddRowToPropTable(ref strTable, new[] { "MIME Bcc", strBcc });
		}
		else
		{
			ExtendedPropertyType eXFrom = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_SENDER_NAME);
			if (eXFrom != null)
			{
				AddRowToPropTable(ref strTable, @"From", eXFrom.Item);
			}
		}

		// These journal, note, delivery and originator rows are added only when the item carries
		// the matching extended property, so most items produce a few of them.
		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_ENTRYTYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalType", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_COMMON_ITEM_TYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalTypeDesc", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_START_DATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalStartTime", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_END_DATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalEndTime", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_START_TIME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalDuration", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_LOG_FLAGS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"JournalFlags", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NOTE_COLOR);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoteColor", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NOTE_HEIGHT);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoteHeight", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NOTE_WIDTH);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoteWidth", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NOTE_X);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoteLeft", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NOTE_Y);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoteTop", eXProp.Item);
		}

		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginatorDeliveryReportReq", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_READ_RECEIPT_REQUESTED);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReadReceiptRequested", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_RECEIPT_TIME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReceiptTime", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_RCVD_REPRESENTING_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"RcvdRepresentingName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_SENT_REPRESENTING_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"SentRepresentName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINAL_DELIVERY_TIME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginalDeliveryTime", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINAL_SENDER_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginalSenderName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINAL_SUBMIT_TIME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginalSubmitTime", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_NON_RECEIPT_NOTIFICATION_REQUESTED);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NonReceiptNotificationReq", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINATOR_NON_DELIVERY_REPORT_REQUESTED);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginatorNonDeliveryReportReq", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_CREATOR_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"CreatorName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_DISCARD_REASON);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"DiscardReason", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_CONTENT_IDENTIFIER);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ContentIdentifier", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_RCVD_BY_NAME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReceivedByName", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDDec.PR_ORIGINAL_DISPLAY_TO);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"OriginalDisplayTo", eXProp.Item);
		}
	}

	private void GetTaskProperties(ref List<List<string>> strTable, TaskType item)
	{
		// Task rows. CompleteDate is added only for completed tasks, and the Owner row from the
		// extended property is kept beside the typed one only when the two values differ.
		AddRowToPropTable(ref strTable, @"Status", item.Status);
		AddRowToPropTable(ref strTable, @"Complete", item.IsComplete);
		AddRowToPropTable(ref strTable, @"ReminderMinutesBeforeStart", (string)item.ReminderMinutesBeforeStart);
		if (item.DueDateSpecified)
		{
			AddRowToPropTable(ref strTable, @"DueDate", item.DueDate);
		}
		AddRowToPropTable(ref strTable, @"ReminderIsSet", item.ReminderIsSet);
		if (item.StartDateSpecified)
		{
			AddRowToPropTable(ref strTable, @"StartDate", item.StartDate);
		}
		if (item.IsComplete)
		{
			AddRowToPropTable(ref strTable, @"CompleteDate", item.CompleteDate);
		}
		AddRowToPropTable(ref strTable, @"Owner", (string)item.Owner);
		AddRowToPropTable(ref strTable, @"TotalWork", item.TotalWork);
		AddRowToPropTable(ref strTable, @"PercentComplete", item.PercentComplete);
		AddRowToPropTable(ref strTable, @"IsRecurring", item.IsRecurring);
		AddRowToPropTable(ref strTable, @"IsTeamTask", item.IsTeamTask);
		AddRowToPropTable(ref strTable, @"Mileage", (string)item.Mileage);
		if (item.AssignedTimeSpecified)
		{
			AddRowToPropTable(ref strTable, @"AssignedTime", item.AssignedTime);
		}
		if (item.Companies != null)
		{
			var strCompanies = "";
			foreach (string s in item.Companies)
			{
				strCompanies += s + "; ";
			}
			AddRowToPropTable(ref strTable, new[] { @"Companies", strCompanies });
		}
		if (item.Contacts != null)
		{
			var strContacts = "";
			foreach (string s in item.Contacts)
			{
				strContacts += s + "; ";
			}
			AddRowToPropTable(ref strTable, new[] { @"Contacts", strContacts });
		}

		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_COMPLETE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskComplete", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_DUE_DATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskDueDate", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_START_DATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskStartDate", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_STATUS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskStatus", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_STATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskState", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_ACTUAL_EFFORT);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskActualEffort", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_ESTIMATED_EFFORT);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskEstimatedEffort", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_MODE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"TaskModeId", eXProp.Item);
		}

		eXProp=ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_TASK_OWNER);
		if (eXProp!=null)
		{
			AddRowToPropTable(ref strTable,@"Owner",eXProp.Item);
		}
		eXProp=ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_REMINDER_OVERRIDE);
		if (eXProp!=null)
		{
			AddRowToPropTable(ref strTable,@"ReminderOverride",bool.Parse((string)eXProp.Item));
		}
	}

	private void GetSpecialProperties(ref List<List<string>> strTable, ItemType item)
	{
		// Exactly one helper runs per item, chosen by the first matching runtime type. Items that
		// are not calendar, contact or task items, messages included, get GetItemProperties.
		if (item is CalendarItemType)
		{
			GetCalendarProperties(ref strTable, item as CalendarItemType);
		}
		else if (item is ContactItemType)
		{
			GetContactProperties(ref strTable, item as ContactItemType);
		}
		else if (item is TaskType)
		{
			GetTaskProperties(ref strTable, item as TaskType);
		}
		else
		{
			GetItemProperties(ref strTable, item);
		}

	}

	private List<List<string>> GetAllProperties(ItemType item)
	{
		// Common rows come first in fixed order, then extended properties, the body and the
		// attachment count, and the type-specific rows last. Duplicate pairs are dropped along the
		// way by AddRowToPropTable.
		var strTable = new List<List<string>>();

		AddRowToPropTable(ref strTable, "Subject", item.Subject);
		AddRowToPropTable(ref strTable, "ClientSubmitTime", item.DateTimeSent);
		AddRowToPropTable(ref strTable, "ClientReceiveTime", item.DateTimeReceived);
		AddRowToPropTable(ref strTable, "To", item.DisplayTo);
		AddRowToPropTable(ref strTable, "Cc", item.DisplayCc);
		AddRowToPropTable(ref strTable, "Created", item.DateTimeCreated);
		AddRowToPropTable(ref strTable, "Type", item.ItemClass);
		AddRowToPropTable(ref strTable, @"Importance", item.Importance.ToString());
		AddRowToPropTable(ref strTable, @"Sensitivity", item.Sensitivity.ToString());

		ExtendedPropertyType eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_MESSAGE_FLAGS);
		if (eXProp != null)
		{
			// Draft status is the unsent bit of the message flags; for example, a flags value with
			// that bit set gives "True".
			int flag = Convert.ToInt32(eXProp.Item);
			AddRowToPropTable(ref strTable, new[] { "IsDraft", Convert.ToBoolean(flag & (int)PropMessageFlags.MSGFLAG_UNSENT).ToString() });
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_ENTRYTYPE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, new[] { "EntryType", (string)eXProp.Item });
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_ICON_INDEX);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, new[] { "IconIndex", eXProp.Item.ToString() });
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_PRIVATE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Private", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_REMINDER_SET);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReminderIsSet", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_MILEAGE);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Mileage", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_BILLING_INFORMATION);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"Billing", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_FLAG_REQUEST);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"FlagRequest", eXProp.Item);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_NO_AGING);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"NoAging", bool.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_COMMON_START);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"CommonStart", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_COMMON_END);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"CommonEnd", DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_COMPANIES);
		if (eXProp != null && eXProp.Item != null)
		{
			// Only the first company in the multi-value property is shown.
			AddRowToPropTable(ref strTable, @"Company",
				(eXProp.Item as NonEmptyArrayOfPropertyValuesType).Items[0]);
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_REMINDER_SIGNAL_TIME);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"ReminderSignalTime",
				DateTime.Parse((string)eXProp.Item));
		}
		eXProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)PropIDHex.PR_SIDE_EFFECTS);
		if (eXProp != null)
		{
			AddRowToPropTable(ref strTable, @"SideEffects", eXProp.Item);
		}


		// The body row is labelled with the body type name, such as Text or HTML, and holds the
		// full body text.
		if (item.Body != null)
		{
			AddRowToPropTable(ref strTable, new[] { (item.Body.BodyType1.ToString()), item.Body.Value });
		}
		if (item.Attachments != null)
		{
			AddRowToPropTable(ref strTable, new[] { "Attachments", item.Attachments.Length.ToString() });
		}
		GetSpecialProperties(ref strTable, item);
		return strTable;
	}

	/// <summary>
	/// Get List of IP by domain or if domain is null - get IP from username
	/// </summary>
	private List<string> GetDomainIPList(string domain, bool bDefaultCredential, ref string username, bool keepDomainInUsername = false)
	{
		// Decides which name to resolve and cleans up the username, which is passed by ref.
		// Without keepDomainInUsername and with explicit credentials, "user@x" is cut to "user",
		// and "CORP\admin" resolves "CORP" and leaves "admin". With default credentials or
		// keepDomainInUsername, the domain argument is resolved and the username is left
		// unchanged.
		List<string> domainIPList = null;
		int indexOSlash = -1;
		if (!keepDomainInUsername)
		{
			// Cutting at '@' happens before the backslash test, so "CORP\admin@x" first becomes
			// "CORP\admin" and is then split at the backslash.
			indexOSlash = bDefaultCredential ? -1 : username.IndexOf("@");
			if (indexOSlash != -1)
			{
				username = username.Substring(0, indexOSlash);
			}
			// With keepDomainInUsername set, this block is skipped and indexOSlash stays -1, so
			// the domain argument is always used in that case.
			indexOSlash = bDefaultCredential ? -1 : username.IndexOf("\\");
		}
		if (indexOSlash == -1)
		{
			domainIPList = ESWUtils.GetIPListFromDomain(domain);
		}
		else
		{
			// The text before the backslash is resolved in place of the domain argument, which is
			// ignored on this path.
			domainIPList = ESWUtils.GetIPListFromDomain(username.Substring(0, indexOSlash));
			username = username.Substring(indexOSlash + 1);
		}
		return domainIPList;
	}

	/// <summary>
	/// Get User name
	/// </summary>
	/// <param name="username">if empty, will be get it from SID</param>
	/// <param name="bDefaultCredential">if true, get username as name of current user</param>
	/// <param name="smtp">will be provide by updating if equals username</param>
	/// <param name="keepDomainInUsername"></param>
	/// <returns></returns>
	private string GetUserName(string username, bool bDefaultCredential, ref string smtp, bool keepDomainInUsername)
	{
		// The name part of the username is taken first; only an empty result with default
		// credentials falls back to the current Windows user name.
		string userName = ESWUtils.GetNameFromAddress(username, keepDomainInUsername);
		if (string.IsNullOrEmpty(userName))
		{
			if (bDefaultCredential)
			{
				userName = ESWUtils.GetCurrentUsername();
			}
		}

		// When the SMTP address names the same account as the username (case-insensitive), smtp is
		// cleared through the ref parameter so the caller treats the connection as the user's own
		// mailbox.
		if (userName.Equals(ESWUtils.GetNameFromAddress(smtp, keepDomainInUsername), StringComparison.OrdinalIgnoreCase))
		{
			smtp = null;
		}
		return userName;
	}

	private string GetMailboxName(string userName, string smtp, string domain, bool bIsPublicFolder)
	{
		// Display name: the SMTP address if given, otherwise user@domain, with " (PF)" appended
		// for public folders.
		string strModifyIfPF = bIsPublicFolder ? " (PF)" : "";
		if (string.IsNullOrEmpty(smtp))
		{
			return userName + "@" + domain + strModifyIfPF;
		}
		else
		{
			return smtp + strModifyIfPF;
		}
	}

	private string GetEmailAddress(string userName, string smtp, string domainIP, bool bIsPublicFolder)
	{
		// Same form as GetMailboxName but using the resolved IP; for example, user U on IP P
		// without SMTP gives "U@P", the key used in mapNameMailboxId.
		string strModifyIfPF = bIsPublicFolder ? " (PF)" : "";
		if (string.IsNullOrEmpty(smtp))
		{
			return userName + "@" + domainIP + strModifyIfPF;
		}
		else
		{
			return smtp + strModifyIfPF;
		}
	}

	private void ParseInitParams(List<InitParam> listParams)
	{
		// Only the key "dumpxml" is recognized and its value is not read; any other key is
		// ignored.
		foreach (var initParam in listParams)
		{
			if (initParam.Key == "dumpxml") bDumpXML = true;
		}
	}

	public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential)
	{
		// The four-argument overload and the two paging methods below throw NotSupportedException;
		// callers must use the nine-argument Connect and GetItems.
		throw new NotSupportedException();
	}
	public event ItemPageDelegate OnReadedItemsPage;

	public List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage)
	{
		throw new NotSupportedException();
	}

	public List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage)
	{
		throw new NotSupportedException();
	}
	#endregion
	}
}

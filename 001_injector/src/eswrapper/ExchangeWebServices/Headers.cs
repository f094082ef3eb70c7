namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;
using System.Web.Services.Protocols;

/// <summary>
/// Schema version of the requests. Exchange2007_SP3 is no schema version: it only ranks a 2007 SP3
/// server between Exchange2007_SP1 and Exchange2010 and is never sent.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public enum ExchangeVersionType {
    Exchange2007, Exchange2007_SP1, Exchange2007_SP3, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1
}

[XmlType(Namespace = EwsNs.T)]
[XmlRoot(Namespace = EwsNs.T, IsNullable = false)]
public class RequestServerVersion : SoapHeader {
    [XmlAttribute]
    public ExchangeVersionType Version;
}

[XmlType(Namespace = EwsNs.T)]
[XmlRoot(Namespace = EwsNs.T, IsNullable = false)]
public class ServerVersionInfo : SoapHeader {
    [XmlAttribute] public int MajorVersion;
    [XmlIgnore] public bool MajorVersionSpecified;
    [XmlAttribute] public int MinorVersion;
    [XmlIgnore] public bool MinorVersionSpecified;
    [XmlAttribute] public int MajorBuildNumber;
    [XmlIgnore] public bool MajorBuildNumberSpecified;
    [XmlAttribute] public int MinorBuildNumber;
    [XmlIgnore] public bool MinorBuildNumberSpecified;
    [XmlAttribute] public string Version;
}

[XmlType(Namespace = EwsNs.T)]
[XmlRoot("ExchangeImpersonation", Namespace = EwsNs.T, IsNullable = false)]
public class ExchangeImpersonationType : SoapHeader {
    public ConnectingSIDType ConnectingSID;
}

/// <summary>
/// The account to act as, named by one of the choice elements.
/// </summary>
[XmlType(Namespace = EwsNs.T)]
public class ConnectingSIDType {
    [XmlElement("PrimarySmtpAddress", typeof(string))]
    [XmlElement("PrincipalName", typeof(string))]
    [XmlElement("SID", typeof(string))]
    [XmlElement("SmtpAddress", typeof(string))]
    [XmlChoiceIdentifier("ItemElementName")]
    public string Item;
    [XmlIgnore]
    public ItemChoiceType ItemElementName;
}

[XmlType(Namespace = EwsNs.T, IncludeInSchema = false)]
public enum ItemChoiceType { PrimarySmtpAddress, PrincipalName, SID, SmtpAddress }
}

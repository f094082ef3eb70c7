namespace injector.eswrapper.ExchangeWebServices {
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web.Services;

internal static class EwsNs {
    internal const string T = "http://schemas.microsoft.com/exchange/services/2006/types";
    internal const string M = "http://schemas.microsoft.com/exchange/services/2006/messages";
}

/// <summary>
/// EWS client proxy: the SOAP operations the mailbox manager calls, with the request version,
/// impersonation and server version headers.
/// </summary>
[WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = EwsNs.M)]
[XmlInclude(typeof(BaseFolderType))]
[XmlInclude(typeof(BaseItemIdType))]
[XmlInclude(typeof(BasePathToElementType))]
[XmlInclude(typeof(BaseResponseMessageType))]
public partial class ExchangeServiceBinding {

    public ExchangeImpersonationType ExchangeImpersonation;
    public RequestServerVersion RequestServerVersionValue;
    public ServerVersionInfo ServerVersionInfoValue;

    private GetPasswordExpirationDateCompletedEventHandler cj;
    private GetSearchableMailboxesCompletedEventHandler ck;
    private SearchMailboxesCompletedEventHandler cl;
    private GetDiscoverySearchConfigurationCompletedEventHandler cm;
    private GetHoldOnMailboxesCompletedEventHandler cn;
    private SetHoldOnMailboxesCompletedEventHandler co;
    private GetNonIndexableItemStatisticsCompletedEventHandler cp;
    private GetNonIndexableItemDetailsCompletedEventHandler cq;
    private MarkAllItemsAsReadCompletedEventHandler cr;
    private MarkAsJunkCompletedEventHandler cs;
    private GetAppManifestsCompletedEventHandler ct;
    private AddNewImContactToGroupCompletedEventHandler cu;
    private AddNewTelUriContactToGroupCompletedEventHandler cv;
    private AddImContactToGroupCompletedEventHandler cw;
    private RemoveImContactFromGroupCompletedEventHandler cx;
    private AddImGroupCompletedEventHandler cy;
    private AddDistributionGroupToImListCompletedEventHandler cz;
    private GetImItemListCompletedEventHandler da;
    private GetImItemsCompletedEventHandler db;
    private RemoveContactFromImListCompletedEventHandler dc;
    private RemoveDistributionGroupFromImListCompletedEventHandler dd;
    private RemoveImGroupCompletedEventHandler de;
    private SetImGroupCompletedEventHandler df;
    private SetImListMigrationCompletedCompletedEventHandler dg;
    private GetUserRetentionPolicyTagsCompletedEventHandler dh;
    private InstallAppCompletedEventHandler di;

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/ResolveNames", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("ResolveNamesResponse", Namespace = EwsNs.M)]
    public ResolveNamesResponseType ResolveNames([XmlElement("ResolveNames", Namespace = EwsNs.M)] ResolveNamesType request) {
        return (ResolveNamesResponseType)this.Invoke("ResolveNames", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/GetFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("GetFolderResponse", Namespace = EwsNs.M)]
    public GetFolderResponseType GetFolder([XmlElement("GetFolder", Namespace = EwsNs.M)] GetFolderType request) {
        return (GetFolderResponseType)this.Invoke("GetFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/FindFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("FindFolderResponse", Namespace = EwsNs.M)]
    public FindFolderResponseType FindFolder([XmlElement("FindFolder", Namespace = EwsNs.M)] FindFolderType request) {
        return (FindFolderResponseType)this.Invoke("FindFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/FindItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("FindItemResponse", Namespace = EwsNs.M)]
    public FindItemResponseType FindItem([XmlElement("FindItem", Namespace = EwsNs.M)] FindItemType request) {
        return (FindItemResponseType)this.Invoke("FindItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/GetItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("GetItemResponse", Namespace = EwsNs.M)]
    public GetItemResponseType GetItem([XmlElement("GetItem", Namespace = EwsNs.M)] GetItemType request) {
        return (GetItemResponseType)this.Invoke("GetItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/CreateItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("CreateItemResponse", Namespace = EwsNs.M)]
    public CreateItemResponseType CreateItem([XmlElement("CreateItem", Namespace = EwsNs.M)] CreateItemType request) {
        return (CreateItemResponseType)this.Invoke("CreateItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/MoveItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("MoveItemResponse", Namespace = EwsNs.M)]
    public MoveItemResponseType MoveItem([XmlElement("MoveItem", Namespace = EwsNs.M)] MoveItemType request) {
        return (MoveItemResponseType)this.Invoke("MoveItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/CopyItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("CopyItemResponse", Namespace = EwsNs.M)]
    public CopyItemResponseType CopyItem([XmlElement("CopyItem", Namespace = EwsNs.M)] CopyItemType request) {
        return (CopyItemResponseType)this.Invoke("CopyItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/CopyFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("CopyFolderResponse", Namespace = EwsNs.M)]
    public CopyFolderResponseType CopyFolder([XmlElement("CopyFolder", Namespace = EwsNs.M)] CopyFolderType request) {
        return (CopyFolderResponseType)this.Invoke("CopyFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/DeleteItem", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("DeleteItemResponse", Namespace = EwsNs.M)]
    public DeleteItemResponseType DeleteItem([XmlElement("DeleteItem", Namespace = EwsNs.M)] DeleteItemType request) {
        return (DeleteItemResponseType)this.Invoke("DeleteItem", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/CreateFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("CreateFolderResponse", Namespace = EwsNs.M)]
    public CreateFolderResponseType CreateFolder([XmlElement("CreateFolder", Namespace = EwsNs.M)] CreateFolderType request) {
        return (CreateFolderResponseType)this.Invoke("CreateFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/DeleteFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("DeleteFolderResponse", Namespace = EwsNs.M)]
    public DeleteFolderResponseType DeleteFolder([XmlElement("DeleteFolder", Namespace = EwsNs.M)] DeleteFolderType request) {
        return (DeleteFolderResponseType)this.Invoke("DeleteFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/UpdateFolder", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("UpdateFolderResponse", Namespace = EwsNs.M)]
    public UpdateFolderResponseType UpdateFolder([XmlElement("UpdateFolder", Namespace = EwsNs.M)] UpdateFolderType request) {
        return (UpdateFolderResponseType)this.Invoke("UpdateFolder", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/CreateAttachment", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("CreateAttachmentResponse", Namespace = EwsNs.M)]
    public CreateAttachmentResponseType CreateAttachment([XmlElement("CreateAttachment", Namespace = EwsNs.M)] CreateAttachmentType request) {
        return (CreateAttachmentResponseType)this.Invoke("CreateAttachment", new object[] { request })[0];
    }

    [SoapHeader("ExchangeImpersonation")]
    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/GetAttachment", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("GetAttachmentResponse", Namespace = EwsNs.M)]
    public GetAttachmentResponseType GetAttachment([XmlElement("GetAttachment", Namespace = EwsNs.M)] GetAttachmentType request) {
        return (GetAttachmentResponseType)this.Invoke("GetAttachment", new object[] { request })[0];
    }

    [SoapHeader("RequestServerVersionValue")]
    [SoapHeader("ServerVersionInfoValue", Direction = SoapHeaderDirection.Out)]
    [SoapDocumentMethod(EwsNs.M + "/GetServerTimeZones", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("GetServerTimeZonesResponse", Namespace = EwsNs.M)]
    public GetServerTimeZonesResponseType GetServerTimeZones([XmlElement("GetServerTimeZones", Namespace = EwsNs.M)] GetServerTimeZonesType request) {
        return (GetServerTimeZonesResponseType)this.Invoke("GetServerTimeZones", new object[] { request })[0];
    }
}

public delegate void GetPasswordExpirationDateCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetSearchableMailboxesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void SearchMailboxesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetDiscoverySearchConfigurationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetHoldOnMailboxesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void SetHoldOnMailboxesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetNonIndexableItemStatisticsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetNonIndexableItemDetailsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void MarkAllItemsAsReadCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void MarkAsJunkCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetAppManifestsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void AddNewImContactToGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void AddNewTelUriContactToGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void AddImContactToGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void RemoveImContactFromGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void AddImGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void AddDistributionGroupToImListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetImItemListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetImItemsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void RemoveContactFromImListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void RemoveDistributionGroupFromImListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void RemoveImGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void SetImGroupCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void SetImListMigrationCompletedCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void GetUserRetentionPolicyTagsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
public delegate void InstallAppCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}

<%-- Stand-in for the view page of every SharePoint document library, <library url>/Forms/AllItems.aspx, with the
     delegate control that SharePoint's master page places on every page --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Register TagPrefix="WebParts" Namespace="System.Web.UI.WebControls.WebParts" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SmartDocuments" Namespace="Lorrarex.SharePoint.SmartDocuments" Assembly="Lorrarex.SharePoint.SmartDocuments" %>
<html>
<head><title><%: SPContext.Current.List.Title %></title></head>
<body>
<form runat="server">
    <WebParts:WebPartManager runat="server" />
    <SmartDocuments:TemplateLibraryConnectorPageDelegate runat="server" />
    <h1><%: SPContext.Current.List.Title %></h1>
    <WebPartPages:ListViewWebPart runat="server" />
    <p>
        <a href="<%: SPContext.Current.Web.Url %>/_layouts/TemplateLibraryConnector/Selector.aspx">New from template</a>
        <a href="<%: SPContext.Current.Web.Url %>/_layouts/listedit.aspx?List=<%: SPContext.Current.List.ID.ToString("B") %>">Library Settings</a>
    </p>
</form>
</body>
</html>

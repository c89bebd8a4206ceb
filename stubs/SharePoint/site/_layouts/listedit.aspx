<%-- Stand-in for SharePoint's library settings page, with the links that each part adds for its settings page --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<html>
<head><title>Library Settings</title></head>
<body>
    <h1><%: SPContext.Current.List.Title %>: Library Settings</h1>
    <ul>
        <li><a href="TemplateLibraryConnector/TemplateLibraryConnectorConfig.aspx?List=<%: SPContext.Current.List.ID.ToString("B") %>">Template Library Connector settings</a></li>
        <li><a href="SmartDocuments/TemplateLibraryConnectorConfig.aspx?List=<%: SPContext.Current.List.ID.ToString("B") %>">SmartDocuments template library settings</a></li>
    </ul>
    <a href="<%: SPContext.Current.Web.Url + "/" + SPContext.Current.List.RootFolder.Url %>/Forms/AllItems.aspx">Back to the library</a>
</body>
</html>

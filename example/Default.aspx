<%-- Stands in for the SharePoint page that hosts the web part. --%>
<%@ Page Language="C#" %>
<%@ Register Assembly="File_Control_Web_Part" Namespace="File_Control_Web_Part" TagPrefix="fc" %>
<html>
<body>
<form runat="server" enctype="multipart/form-data">
<fc:FileControl_WebPart id="Files" runat="server" SaveToLocation="/tmp/file-control" VirtualPathLocation="/docs/" />
</form>
</body>
</html>

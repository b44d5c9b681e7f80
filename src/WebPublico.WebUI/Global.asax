<%@ Application Inherits="WebPublico.WebUI.MvcApplication" Language="C#" %>

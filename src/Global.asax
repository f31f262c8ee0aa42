<%@ Application Codebehind="Global.asax.cs" Inherits="EventSite.MvcApplication" Language="C#" %>

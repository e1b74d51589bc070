<%@ Application Codebehind="Global.asax.cs" Inherits="MELSAVEL.MvcApplication" Language="C#" %>

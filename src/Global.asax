<%@ Application Codebehind="Global.asax.cs" Inherits="PQIWS_API.WebApiApplication" Language="C#" %>

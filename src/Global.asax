<%@ Application Codebehind="Global.asax.cs" Inherits="MelraDex.InternalApi.WebApiApplication" Language="C#" %>

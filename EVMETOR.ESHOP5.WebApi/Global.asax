<%@ Application Codebehind="Global.asax.cs" Inherits="EVMETOR.ESHOP5.WebApi.WebApiApplication" Language="C#" %>

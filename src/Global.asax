<%@ Application Codebehind="Global.asax.cs" Inherits="TheChefDay.MvcApplication" Language="C#" %>

<%@ Application Inherits="Web.MvcApplication" Language="C#" %>

<%@ Application Inherits="ChartApplication.MvcApplication" Language="C#" %>

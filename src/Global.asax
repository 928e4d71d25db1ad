<%@ Application Inherits="Api.Authorization_Net.WebApiApplication" Language="C#" %>

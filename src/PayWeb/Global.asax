<%@ Application Language="C#" Inherits="PayWeb.Global" %>

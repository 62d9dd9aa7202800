<%@ WebService Language="C#" CodeBehind="EvroLin.asmx.cs" Class="PayWeb.EvroLin" %>

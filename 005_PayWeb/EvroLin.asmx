<%@ WebService Language="C#" CodeBehind="src/EvroLin.asmx.cs" Class="PayWeb.EvroLin" %>

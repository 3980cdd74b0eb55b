<%@ WebService Class="LogicNP.CryptoObfuscator.ExceptionReportingService, 003_App" %>

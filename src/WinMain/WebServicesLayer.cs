namespace DormeVan.WinMain
{
	using System;
	using System.Configuration;
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// Calls of the main program to the service at the app config's address. A failure here must
	/// not hide the caller's own work or error, so it is written to the user log and the call
	/// returns null.
	/// </summary>
	public class WebServicesLayer
	{
		public static string GetSysParmValueBySysParmID(string sysParmID)
		{
			try
			{
				return GetService().GetSysParmValueBySysParmID(sysParmID);
			}
			catch(Exception ep)
			{
				SystemFrameworks.UserLog.Write(ep.Message);
				return null;
			}
		}

		public static void ReportException(string text)
		{
			try
			{
				GetService().ReportException(text);
			}
			catch(Exception ep)
			{
				SystemFrameworks.UserLog.Write(ep.Message);
			}
		}

		private static Service GetService()
		{
			Service service = new Service();
			service.Url = ConfigurationSettings.AppSettings[frmMain.c_ServiceUriKey];
			return service;
		}

		[WebServiceBinding(Namespace = "http://tempuri.org/")]
		private class Service : SoapHttpClientProtocol
		{
			[SoapDocumentMethod("http://tempuri.org/GetSysParmValueBySysParmID")]
			public string GetSysParmValueBySysParmID(string sysParmID)
			{
				return (string)Invoke("GetSysParmValueBySysParmID", new object[] { sysParmID })[0];
			}

			[SoapDocumentMethod("http://tempuri.org/ReportException")]
			public void ReportException(string text)
			{
				Invoke("ReportException", new object[] { text });
			}
		}
	}
}

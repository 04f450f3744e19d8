/*
 * Static client-side wrapper over a SOAP web service that reads and saves KB control, KB item and
 * KB item content records as DataSets. Each public call builds a fresh proxy through the
 * parameterless GetWebServiceReference. That proxy authenticates with the GUID held on the main
 * form and takes its endpoint from a system parameter, then the app config, then a built-in local
 * default. Network, SOAP and other errors are caught and shown as modal message boxes by
 * HandleWebServicesException or HandleSoapException. The call then returns null, false or an empty
 * string, so callers never see the exception.
 */
using System;
using System.Data;
using System.Net;
using System.Windows.Forms;
using System.Web.Services;
using Microsoft.Web.Services2;
using System.Web.Services.Protocols;
using DormeVan.SystemFrameworks;

namespace DormeVan.WinKB
{
	/// <summary>
	/// Holds no instance state; every member is static.
	/// </summary>
	public class WSLayer
	{
		/// <summary>
		/// The IV_ text and caption pairs are shown by HandleWebServicesException, chosen by
		/// exception category. The SP_ pairs are shown by HandleSoapException, chosen by the
		/// fault's Actor.
		/// </summary>
		public const string IV_WEBEXCEPTION_TEXT = "远程服务器没有响应，请稍后再试！";
		public const string IV_WEBEXCEPTION_TITLE = "网络错误";
		public const string IV_SOAPEXCEPTION_TEXT = "系统没有通过鉴权！";
		public const string IV_SOAPEXCEPTION_TITLE = "鉴权错误";
		public const string IV_EXCEPTION_TEXT = "系统发生错误，请通知系统管理员！";
		public const string IV_EXCEPTION_TITLE = "系统错误";
		public const string SP_LOGON_TEXT = "用户名或密码有误！";
		public const string SP_LOGON_TITLE = "登录错误";
		public const string SP_SECURITY_TEXT = "系统没有通过鉴权！";
		public const string SP_SECURITY_TITLE = "鉴权错误";
		public const string SP_LOGIC_TEXT = "系统发生错误，请通知系统管理员！";
		public const string SP_LOGIC_TITLE = "系统错误";
		public const string SP_CONCURRENCY_TEXT = "系统并发错误！";
		public const string SP_CONCURRENCY_TITLE = "并发错误";
		public const string SP_LICENSE_TEXT = "授权用户数已满！";
		public const string SP_LICENSE_TITLE = "用户数已满";

		/// <summary>
		/// Shows the box for the category. WebExceptionFirstUse and None match no case and show
		/// nothing. MessageBox.Show is modal, so this returns only after the user closes the box.
		/// </summary>
		public static void HandleWebServicesException( WebServicesExceptionType exceptionType )
		{
			switch(exceptionType)
			{
				case WebServicesExceptionType.WebException:
					MessageBox.Show(IV_WEBEXCEPTION_TEXT,IV_WEBEXCEPTION_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				case WebServicesExceptionType.SoapException:
					MessageBox.Show(IV_SOAPEXCEPTION_TEXT,IV_SOAPEXCEPTION_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				case WebServicesExceptionType.Exception:
					MessageBox.Show(IV_EXCEPTION_TEXT,IV_EXCEPTION_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Chooses a message from soapEx.Actor. A null Actor matches no case and goes to default,
		/// so it is shown as a network error. The fault message is logged after the switch on every
		/// path except the one that exits the process.
		/// </summary>
		public static void HandleSoapException( SoapException soapEx )
		{
			switch(soapEx.Actor)
			{
				case "Security":
					MessageBox.Show(SP_SECURITY_TEXT,SP_SECURITY_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				case "Logon":
					MessageBox.Show(SP_LOGON_TEXT,SP_LOGON_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
                    // Uses its own inline text but reuses the logon caption.
                    case "UserInvalid":
                    MessageBox.Show("该用户名已失效！", SP_LOGON_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case "Logic":
					MessageBox.Show(SP_LOGIC_TEXT,SP_LOGIC_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				case "Concurrency":
					MessageBox.Show(SP_CONCURRENCY_TEXT,SP_CONCURRENCY_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
				case "License":
					MessageBox.Show(SP_LICENSE_TEXT,SP_LICENSE_TITLE,MessageBoxButtons.OK,MessageBoxIcon.Error);
					break;
                    // An empty Actor is acted on only when the fault code name is InvalidSecurity.
                    // Any other code shows nothing and is only logged.
                    case "" :
                    if(soapEx.Code.Name == "InvalidSecurity")
                    {
                        // Warns the user about the local clock. Environment.Exit(0) then ends the
                        // process, so the UserLog.Write below is never reached on this path.
                        WinMain.Helper.MsgWarning("计算机本地时间不准，请调整计算机本地时间再重试！");                        
                        Environment.Exit(0);
                    }
                    break;
				// Any Actor not listed above is reported with the network-error box.
				default:
					HandleWebServicesException(WebServicesExceptionType.WebException);
					break;
			}
            UserLog.Write(soapEx.Message);
		}

		/// <summary>
		/// Proxy factory used by every public wrapper. It resolves to the GUID overload because it
		/// passes a single string.
		/// </summary>
		private static DormeVan.WinKB.WebService.ServiceWse GetWebServiceReference()
		{
            return GetWebServiceReference(WinMain.frmMain.guid);
		}

		/// <summary>
		/// Builds a proxy that sends a username and password in the credential header instead of a
		/// GUID. Its endpoint comes only from the config key, falling back to the built-in local
		/// address when the key is missing.
		/// </summary>
		private static DormeVan.WinKB.WebService.ServiceWse GetWebServiceReference( string username , string password )
		{
			DormeVan.WinKB.WebService.ServiceWse service = new DormeVan.WinKB.WebService.ServiceWse();

			string uriString = System.Configuration.ConfigurationSettings.AppSettings[WinMain.frmMain.c_ServiceUriKey];

			if(uriString != null)
				service.Url = uriString;
			else
				service.Url = "http://localhost/iCargo_WebService/Service.asmx" ;

            // These filters go on the pipeline of this newly created proxy, so they are added once
            // per proxy.
            service.Pipeline.InputFilters.Add(new WebServiceZipFilter.UnZipFilter());
            service.Pipeline.OutputFilters.Add(new WebServiceZipFilter.ZipFilter());
            // Enabled and MinFilterSizeKB are set through the type name, so they are static and
            // shared by every ZipFilter. Each proxy build resets them to disabled with a zero
            // threshold.
            WebServiceZipFilter.ZipFilter.Enabled = false;
            WebServiceZipFilter.ZipFilter.MinFilterSizeKB = 0;

			DormeVan.WinKB.WebService.CredentialSoapHeader header = new DormeVan.WinKB.WebService.CredentialSoapHeader();

			header.Username = username;
			header.Password = password;
			
			service.CredentialSoapHeaderValue = header;

			return service;
		}

        /// <summary>
        /// Builds the GUID-authenticated proxy. The endpoint is chosen in order: the CMSUri system
        /// parameter, then the config key, then the built-in local address. For example, an empty
        /// CMSUri and a missing key give the local default.
        /// </summary>
        private static DormeVan.WinKB.WebService.ServiceWse GetWebServiceReference(string guid)
        {
            DormeVan.WinKB.WebService.ServiceWse service = new DormeVan.WinKB.WebService.ServiceWse();

            // Nothing here is inside a try, so an exception from this lookup goes to whoever
            // called the public wrapper.
            string uriString = WinMain.WebServicesLayer.GetSysParmValueBySysParmID("CMSUri");      

            // Null and empty both count as unset for the system parameter. The config value below
            // is tested for null only.
            if ((uriString == null) || (uriString == ""))
                uriString = System.Configuration.ConfigurationSettings.AppSettings[WinMain.frmMain.c_ServiceUriKey];
            
            if (uriString != null)
                service.Url = uriString;
            else
                service.Url = "http://localhost/iCargo_WebService/Service.asmx";

            service.Pipeline.InputFilters.Add(new WebServiceZipFilter.UnZipFilter());
            service.Pipeline.OutputFilters.Add(new WebServiceZipFilter.ZipFilter());
            WebServiceZipFilter.ZipFilter.Enabled = false;
            WebServiceZipFilter.ZipFilter.MinFilterSizeKB = 0;

            DormeVan.WinKB.WebService.CredentialSoapHeader header = new DormeVan.WinKB.WebService.CredentialSoapHeader();

            // Only the GUID is set; the username and password in this header stay unset.
            header.Guid = guid;

            service.CredentialSoapHeaderValue = header;

            return service;
        }



		/// <summary>
		/// Every wrapper below follows this pattern: build the proxy, call one service method
		/// inside a try, and on failure show a box and return the starting default. Here that
		/// default is null, so a null result may mean a box has already been shown.
		/// </summary>
		public static System.Data.DataSet GetKBControlByKBControlID( string id )
		{
			DataSet kbcontrolData = null;

			// The proxy is created before the try, so a failure while building it reaches the
			// caller instead of showing a box.
			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			// WebException and SoapException must be caught before the general Exception catch,
			// which would otherwise take them.
			try
			{
				kbcontrolData = service.GetKBControlByKBControlID( id );
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbcontrolData;
		}

		/// <summary>
		/// The condition string goes to the service unchanged. The result is null on failure.
		/// </summary>
		public static System.Data.DataSet GetKBControlByCondition( string condition )
		{
			DataSet kbcontrolData = null;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbcontrolData = service.GetKBControlByCondition( condition );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbcontrolData;
		}

		/// <summary>
		/// Returns the service's flag, or false after a caught error. So false alone does not tell
		/// whether an error box was shown.
		/// </summary>
		public static bool SaveKBControl( System.Data.DataSet kbcontrolData )
		{
			bool Success = false;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				Success = service.SaveKBControl( kbcontrolData );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return Success;
		}

		/// <summary>
		/// Returns the next KB item ID from the service. On failure it returns the empty string it
		/// started with, so an empty result signals failure.
		/// </summary>
		public static string NextKBItemID()
		{
			string kbitemid = "";

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbitemid = service.NextKBItemID();
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbitemid;
		}

		/// <summary>
		/// Same pattern as the control lookup, but for KB items; null on failure.
		/// </summary>
		public static System.Data.DataSet GetKBItemByKBItemID( string id )
		{
			DataSet kbitemData = null;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbitemData = service.GetKBItemByKBItemID( id );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbitemData;
		}

		/// <summary>
		/// Passes the condition through unchanged; null on failure.
		/// </summary>
		public static System.Data.DataSet GetKBItemByCondition( string condition )
		{
			DataSet kbitemData = null;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbitemData = service.GetKBItemByCondition( condition );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbitemData;
		}

		/// <summary>
		/// Returns the service's flag, or false after a caught error.
		/// </summary>
		public static bool SaveKBItem( System.Data.DataSet kbitemData )
		{
			bool Success = false;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				Success = service.SaveKBItem( kbitemData );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return Success;
		}

		/// <summary>
		/// Fetches one KB item content record by ID; null on failure.
		/// </summary>
		public static System.Data.DataSet GetKBItemContentByKBItemContentID( string id )
		{
			DataSet kbitemcontentData = null;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbitemcontentData = service.GetKBItemContentByKBItemContentID( id );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbitemcontentData;
		}

		/// <summary>
		/// Condition query for item content; null on failure.
		/// </summary>
		public static System.Data.DataSet GetKBItemContentByCondition( string condition )
		{
			DataSet kbitemcontentData = null;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				kbitemcontentData = service.GetKBItemContentByCondition( condition );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return kbitemcontentData;
		}

		/// <summary>
		/// Saves KB item content; false on failure or when the service reports failure.
		/// </summary>
		public static bool SaveKBItemContent( System.Data.DataSet kbitemcontentData )
		{
			bool Success = false;

			DormeVan.WinKB.WebService.ServiceWse service = GetWebServiceReference();

			try
			{
				Success = service.SaveKBItemContent( kbitemcontentData );
				
			}
			catch(WebException)
			{
				HandleWebServicesException( WebServicesExceptionType.WebException );
			}
			catch(SoapException se)
			{
				HandleSoapException( se );
			}
			catch(Exception)
			{
				HandleWebServicesException( WebServicesExceptionType.Exception );
			}

			return Success;
		}
	}
}

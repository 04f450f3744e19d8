/*
 * Web-service failure categories that select which error box is shown.
 */
using System;

namespace DormeVan.WinKB
{
	public enum WebServicesExceptionType
	{
		WebExceptionFirstUse,
		WebException,
		SoapException,
		Exception,
		None,
	}
}

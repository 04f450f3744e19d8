/*
 * Client proxy for the knowledge-base calls. Each method passes its SOAP method name and arguments
 * to Invoke, which serializes them into a document-style request, posts it to the proxy's Url and
 * returns the response's values. The method then casts the first of those values to its own return
 * type. The calls come in three families of get by ID, get by condition and save, for KBControl,
 * KBItem and KBItemContent, plus NextKBItemID. The only state shared between calls is
 * CredentialSoapHeaderValue, which each call reads when it is made.
 */
namespace DormeVan.WinKB.WebService
{
	using System.Data;
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// Proxy of the knowledge-base web service, sent through the WSE filter pipeline. Every call
	/// carries the CredentialSoapHeader.
	/// </summary>
	[WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
	public class ServiceWse : Microsoft.Web.Services2.WebServicesClientProtocol
	{
		/// <summary>
		/// Each method's SoapHeader attribute names this field, so a call sends whatever credential
		/// the field holds at the moment of that call.
		/// </summary>
		public CredentialSoapHeader CredentialSoapHeaderValue;

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBControlByKBControlID")]
		public DataSet GetKBControlByKBControlID(string id)
		{
			// Invoke returns the response's values in order, and element 0 is the method's return
			// value; a value of another type makes the cast throw InvalidCastException.
			return (DataSet)Invoke("GetKBControlByKBControlID", new object[] { id })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBControlByCondition")]
		public DataSet GetKBControlByCondition(string condition)
		{
			// The condition text goes to the service unchanged; the proxy neither checks nor
			// escapes it.
			return (DataSet)Invoke("GetKBControlByCondition", new object[] { condition })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/SaveKBControl")]
		public bool SaveKBControl(DataSet kbcontrolData)
		{
			// A DataSet is sent as a diffgram, so the service receives each row's state and
			// original values along with the current ones.
			return (bool)Invoke("SaveKBControl", new object[] { kbcontrolData })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/NextKBItemID")]
		public string NextKBItemID()
		{
			// The method takes no arguments, but Invoke still needs an argument array, so an empty
			// one is passed.
			return (string)Invoke("NextKBItemID", new object[0])[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBItemByKBItemID")]
		public DataSet GetKBItemByKBItemID(string id)
		{
			return (DataSet)Invoke("GetKBItemByKBItemID", new object[] { id })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBItemByCondition")]
		public DataSet GetKBItemByCondition(string condition)
		{
			return (DataSet)Invoke("GetKBItemByCondition", new object[] { condition })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/SaveKBItem")]
		public bool SaveKBItem(DataSet kbitemData)
		{
			return (bool)Invoke("SaveKBItem", new object[] { kbitemData })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBItemContentByKBItemContentID")]
		public DataSet GetKBItemContentByKBItemContentID(string id)
		{
			return (DataSet)Invoke("GetKBItemContentByKBItemContentID", new object[] { id })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/GetKBItemContentByCondition")]
		public DataSet GetKBItemContentByCondition(string condition)
		{
			return (DataSet)Invoke("GetKBItemContentByCondition", new object[] { condition })[0];
		}

		[SoapHeader("CredentialSoapHeaderValue"), SoapDocumentMethod("http://tempuri.org/SaveKBItemContent")]
		public bool SaveKBItemContent(DataSet kbitemcontentData)
		{
			return (bool)Invoke("SaveKBItemContent", new object[] { kbitemcontentData })[0];
		}
	}

	/// <summary>
	/// Deriving from SoapHeader lets the XML serializer write the public fields below as child
	/// elements of this header in the SOAP envelope.
	/// </summary>
	public class CredentialSoapHeader : SoapHeader
	{
		public string Username;
		public string Password;
		public string Guid;
	}
}

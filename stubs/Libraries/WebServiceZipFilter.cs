// Stand-in for WebServiceZipFilter (outside library, not served by any registry): WSE filters that
// gzip a request's SOAP body into a base64 <zip> element and expand such a body in a response.
namespace WebServiceZipFilter
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Text;
	using Microsoft.Web.Services2;

	public class ZipFilter : SoapOutputFilter
	{
		public const string Namespace = "urn:WebServiceZipFilter";
		public static bool Enabled = true;
		public static int MinFilterSizeKB = 8;

		/// <summary>
		/// Compresses the body when enabled and its text is at least MinFilterSizeKB long.
		/// </summary>
		public override void ProcessMessage(SoapEnvelope envelope)
		{
			string body = envelope.Body.InnerXml;
			if (!Enabled || body.Length < MinFilterSizeKB * 1024)
				return;
			MemoryStream zipped = new MemoryStream();
			using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress))
			{
				byte[] data = Encoding.UTF8.GetBytes(body);
				gzip.Write(data, 0, data.Length);
			}
			envelope.Body.InnerXml = "<zip xmlns=\"" + Namespace + "\">" + Convert.ToBase64String(zipped.ToArray()) + "</zip>";
		}
	}

	public class UnZipFilter : SoapInputFilter
	{
		/// <summary>
		/// Expands a body that holds a <zip> element; any other body stays as it is.
		/// </summary>
		public override void ProcessMessage(SoapEnvelope envelope)
		{
			System.Xml.XmlElement zip = envelope.Body.FirstChild as System.Xml.XmlElement;
			if (zip == null || zip.LocalName != "zip" || zip.NamespaceURI != ZipFilter.Namespace)
				return;
			using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(zip.InnerText)), CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
				envelope.Body.InnerXml = reader.ReadToEnd();
		}
	}
}

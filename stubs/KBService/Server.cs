// Stand-in for the knowledge-base web service: answers the client's SOAP 1.1 calls on a loopback
// port with the methods of Service. It checks no credentials.
namespace KBService
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Threading;
	using System.Web.Services.Protocols;
	using System.Xml;
	using System.Xml.Serialization;

	public class Server
	{
		private const string Namespace = "http://tempuri.org/";
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		private readonly Service service;
		private readonly HttpListener listener = new HttpListener();

		public Server(string database)
		{
			service = new Service(database);
		}

		public static void Main()
		{
			string database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["Database"]);
			Server server = new Server(database);
			server.Start(int.Parse(ConfigurationManager.AppSettings["Port"]));
			Console.WriteLine("Answering on " + server.listener.Prefixes.First() + ", data in " + database);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Answer(context);
			}
		}

		private static XmlSerializer Serializer(string element, XmlReflectionMember[] members)
		{
			XmlMembersMapping mapping = new XmlReflectionImporter().ImportMembersMapping(element, Namespace, members, true);
			return XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0];
		}

		/// <summary>
		/// Calls the Service method named by the body's element; its failure goes back as a SOAP
		/// fault whose actor is the SoapException's, else Logic.
		/// </summary>
		private void Answer(HttpListenerContext context)
		{
			XmlSerializer result = null;
			object[] values = null;
			SoapException fault = null;
			try
			{
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				// The method is chosen by the local name of the body's first element, and the
				// SOAPAction header is not read; ASP.NET's web service host routes by SOAPAction
				// by default.
				XmlElement call = request.GetElementsByTagName("Body", SoapNamespace)[0].ChildNodes.OfType<XmlElement>().First();
				MethodInfo method = typeof(Service).GetMethod(call.LocalName);
				XmlReflectionMember[] parameters = method.GetParameters()
					.Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType }).ToArray();
				object[] arguments = (object[])Serializer(method.Name, parameters).Deserialize(new XmlNodeReader(call));
				object returned = method.Invoke(service, arguments);
				bool hasResult = method.ReturnType != typeof(void);
				XmlReflectionMember[] results = hasResult
					? new[] { new XmlReflectionMember { MemberName = method.Name + "Result", MemberType = method.ReturnType } }
					: new XmlReflectionMember[0];
				result = Serializer(method.Name + "Response", results);
				values = hasResult ? new[] { returned } : new object[0];
			}
			catch (Exception ep)
			{
				Exception cause = ep is TargetInvocationException ? ep.InnerException : ep;
				fault = cause as SoapException ?? new SoapException(cause.Message, SoapException.ServerFaultCode, "Logic");
				context.Response.StatusCode = 500;
			}
			context.Response.ContentType = "text/xml; charset=utf-8";
			using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				writer.WriteStartElement("soap", "Envelope", SoapNamespace);
				writer.WriteStartElement("soap", "Body", SoapNamespace);
				if (fault == null)
					result.Serialize(writer, values);
				else
				{
					writer.WriteStartElement("soap", "Fault", SoapNamespace);
					// The fault code written here is soap:Server even when the SoapException
					// carries another Code, whereas ASP.NET writes the exception's own code.
					writer.WriteElementString("faultcode", "soap:Server");
					writer.WriteElementString("faultstring", fault.Message);
					writer.WriteElementString("faultactor", fault.Actor);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			context.Response.Close();
		}
	}
}

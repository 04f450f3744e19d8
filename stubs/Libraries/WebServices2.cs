// Stand-in for Microsoft.Web.Services2 (WSE 2.0, outside library, not served by any registry): a
// SOAP client protocol whose pipeline runs its output filters on every request envelope and its
// input filters on every response envelope; only the members the program calls.
namespace Microsoft.Web.Services2
{
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Web.Services.Protocols;
	using System.Xml;

	public class SoapEnvelope : XmlDocument
	{
		public XmlElement Body
		{
			get { return (XmlElement)DocumentElement.GetElementsByTagName("Body", DocumentElement.NamespaceURI)[0]; }
		}
	}

	public abstract class SoapInputFilter
	{
		public abstract void ProcessMessage(SoapEnvelope envelope);
	}

	public abstract class SoapOutputFilter
	{
		public abstract void ProcessMessage(SoapEnvelope envelope);
	}

	public class Pipeline
	{
		public readonly List<SoapInputFilter> InputFilters = new List<SoapInputFilter>();
		public readonly List<SoapOutputFilter> OutputFilters = new List<SoapOutputFilter>();
	}

	public class WebServicesClientProtocol : SoapHttpClientProtocol
	{
		private readonly Pipeline pipeline = new Pipeline();

		public Pipeline Pipeline
		{
			get { return pipeline; }
		}

		protected override XmlReader GetReaderForMessage(SoapClientMessage message, int bufferSize)
		{
			SoapEnvelope envelope = new SoapEnvelope();
			envelope.Load(message.Stream);
			foreach (SoapInputFilter filter in pipeline.InputFilters)
				filter.ProcessMessage(envelope);
			return new XmlTextReader(new StringReader(envelope.OuterXml));
		}

		protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
		{
			return new FilteringWriter(this, message.Stream);
		}

		/// <summary>
		/// Collects the request; when its envelope is closed, the output filters run on it and the
		/// result goes to the request stream.
		/// </summary>
		private class FilteringWriter : XmlTextWriter
		{
			private readonly WebServicesClientProtocol protocol;
			private readonly Stream target;
			private readonly MemoryStream buffer;
			private int depth;

			public FilteringWriter(WebServicesClientProtocol protocol, Stream target) : this(protocol, target, new MemoryStream())
			{
			}

			private FilteringWriter(WebServicesClientProtocol protocol, Stream target, MemoryStream buffer) : base(buffer, new UTF8Encoding(false))
			{
				this.protocol = protocol;
				this.target = target;
				this.buffer = buffer;
			}

			public override void WriteStartElement(string prefix, string localName, string ns)
			{
				base.WriteStartElement(prefix, localName, ns);
				depth++;
			}

			public override void WriteEndElement()
			{
				base.WriteEndElement();
				Closed();
			}

			public override void WriteFullEndElement()
			{
				base.WriteFullEndElement();
				Closed();
			}

			private void Closed()
			{
				if (--depth > 0)
					return;
				base.Flush();
				SoapEnvelope envelope = new SoapEnvelope();
				envelope.Load(new MemoryStream(buffer.ToArray()));
				foreach (SoapOutputFilter filter in protocol.pipeline.OutputFilters)
					filter.ProcessMessage(envelope);
				envelope.Save(new XmlTextWriter(target, new UTF8Encoding(false)));
			}
		}
	}
}

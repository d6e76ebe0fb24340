using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace proxy_system
{
	/// <summary>
	/// Cliente do web service NFS-e da SYSTEM (SOAP 1.1, document/literal wrapped)
	/// </summary>
	[WebServiceBinding(Name = "NfseServiceSoapBinding", Namespace = NS)]
	public class NfseService_Homolog : SoapHttpClientProtocol
	{
		private const string NS = "http://nfse.abrasf.org.br";

		/// <summary>Gera a NFS-e de um RPS</summary>
		[SoapDocumentMethod(NS + "/GerarNfse", RequestNamespace = NS, ResponseNamespace = NS)]
		[return: XmlElement("outputXML")]
		public string GerarNfse(string nfseCabecMsg, string nfseDadosMsg)
		{
			return (string)Invoke("GerarNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
		}

		/// <summary>Cancela a NFS-e e gera a que a substitui</summary>
		[SoapDocumentMethod(NS + "/SubstituirNfse", RequestNamespace = NS, ResponseNamespace = NS)]
		[return: XmlElement("outputXML")]
		public string SubstituirNfse(string nfseCabecMsg, string nfseDadosMsg)
		{
			return (string)Invoke("SubstituirNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
		}

		/// <summary>Cancela a NFS-e</summary>
		[SoapDocumentMethod(NS + "/CancelarNfse", RequestNamespace = NS, ResponseNamespace = NS)]
		[return: XmlElement("outputXML")]
		public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg)
		{
			return (string)Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
		}

		/// <summary>Consulta as NFS-e de uma faixa de números</summary>
		[SoapDocumentMethod(NS + "/ConsultarNfseFaixa", RequestNamespace = NS, ResponseNamespace = NS)]
		[return: XmlElement("outputXML")]
		public string ConsultarNfseFaixa(string nfseCabecMsg, string nfseDadosMsg)
		{
			return (string)Invoke("ConsultarNfseFaixa", new object[] { nfseCabecMsg, nfseDadosMsg })[0];
		}
	}
}

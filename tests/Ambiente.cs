using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/// <summary>
	/// Pasta de trabalho nova para cada teste: o plugin, o log e o configurador usam a pasta atual
	/// </summary>
	public abstract class Ambiente : IDisposable
	{
		protected const string NS = "http://www.abrasf.org.br/nfse.xsd";
		protected static readonly string EXEMPLO = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exemplo");
		protected static readonly X509Certificate2 Certificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teste.pfx"), "1234");
		private readonly string anterior = Directory.GetCurrentDirectory();
		private readonly string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		protected Ambiente()
		{
			Directory.CreateDirectory(pasta);
			Directory.SetCurrentDirectory(pasta);
		}

		public virtual void Dispose()
		{
			Directory.SetCurrentDirectory(anterior);
			Directory.Delete(pasta, true);
		}

		/// <summary>Lê o XML com XmlSerializer, como a solução</summary>
		protected static T Le<T>(string xml)
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
		}

		/// <summary>Texto do primeiro elemento de nome local tag</summary>
		protected static string Valor(string xml, string tag)
		{
			return XDocument.Parse(xml).Descendants().First(e => e.Name.LocalName == tag).Value;
		}
	}
}

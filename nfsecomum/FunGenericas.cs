using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Funcoes
{
	/// <summary>
	/// Funções genéricas da solução
	/// </summary>
	public static class FunGenericas
	{
		private const string ARQUIVO = "configurador.xml";

		/// <summary>
		/// Valor da configuração chave da empresa, lido do configurador.xml da pasta de trabalho:
		/// um elemento empresa por CNPJ (atributo cnpj) com um elemento por configuração
		/// </summary>
		/// <param name="cnpj">CNPJ da empresa</param>
		/// <param name="chave">Nome da configuração</param>
		/// <returns>O valor, ou "" quando o arquivo, a empresa ou a configuração não existe</returns>
		public static string BuscaComplementosConfigurador(string cnpj, string chave)
		{
			if (!File.Exists(ARQUIVO)) return "";
			XElement empresa = XDocument.Load(ARQUIVO).Root.Elements("empresa").FirstOrDefault(e => (string)e.Attribute("cnpj") == cnpj);
			XElement valor = empresa == null ? null : empresa.Element(chave);
			return valor == null ? "" : valor.Value;
		}
	}
}

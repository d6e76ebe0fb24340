using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
	/// <summary>
	/// Interface pela qual a solução NFS-e chama as operações de um plugin
	/// </summary>
	public interface IPluginSolucao
	{
		void Versao(ref string versao);
		void RetornaURLs(ref string producao, ref string homologacao);
		void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
		void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
	}

	/// <summary>
	/// Log da solução, gravado no arquivo nfse.log da pasta de trabalho
	/// </summary>
	public static class Log
	{
		private const string ARQUIVO = "nfse.log";
		private static readonly object trava = new object();

		/// <summary>
		/// Acrescenta a linha ao log, com a data e a hora
		/// </summary>
		public static void WriteLine(string linha)
		{
			lock (trava)
				File.AppendAllText(ARQUIVO, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
		}
	}

	/// <summary>
	/// Rotinas comuns aos plugins
	/// </summary>
	public static class Rotinas
	{
		/// <summary>
		/// Resposta da solução para uma operação que o plugin não oferece
		/// </summary>
		/// <param name="operacao">Nome da operação</param>
		public static string OperacaoNaoImplementada(string operacao)
		{
			return "<ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno><Codigo>999</Codigo>" +
				"<Mensagem>Operação " + operacao + " não implementada para este provedor</Mensagem>" +
				"<Correcao>Utilize uma operação oferecida pelo provedor</Correcao></MensagemRetorno></ListaMensagemRetorno>";
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using plugins;

namespace exemplo
{
	/// <summary>
	/// Exemplo que faz a parte da solução NFS-e: cria o plugin, lê o pedido do arquivo e chama a operação
	/// </summary>
	public static class Programa
	{
		/// <summary>Tipo do pedido de cada operação</summary>
		private static readonly Dictionary<string, Type> TIPOS = new Dictionary<string, Type> {
			{ "enviar", typeof(BeltaroEnviarLoteRpsEnvio) },
			{ "sincrono", typeof(BeltaroEnviarLoteRpsEnvio) },
			{ "consultarlote", typeof(BeltaroConsultarLoteRpsEnvio) },
			{ "consultarrps", typeof(BeltaroConsultarNfseRpsEnvio) },
			{ "consultarnfse", typeof(BeltaroConsultarNfseEnvio) },
			{ "cancelar", typeof(BeltaroCancelarNfseEnvio) } };

		static int Main(string[] args)
		{
			if (args.Length == 0){
				Console.WriteLine("uso: exemplo versao | exemplo OPERACAO pedido.xml URL [certificado.pfx senha]");
				Console.WriteLine("operações: " + string.Join(", ", TIPOS.Keys));
				return 1;
			}
			try{
				X509Certificate2 certificado = args.Length > 4 ? new X509Certificate2(args[3], args[4]) : null;
				Console.WriteLine(Executa(args[0], args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null, certificado));
				return 0;
			}catch(Exception ex){
				Console.WriteLine(ex);
				return 1;
			}
		}

		/// <summary>
		/// Chama a operação do plugin pela interface da solução, com o pedido lido do arquivo
		/// </summary>
		/// <param name="operacao">versao, enviar, sincrono, consultarlote, consultarrps, consultarnfse ou cancelar</param>
		/// <param name="arquivo">XML do pedido</param>
		/// <param name="url">URL do web service</param>
		/// <param name="certificado">Certificado de transmissão, ou null</param>
		/// <returns>Resposta do plugin</returns>
		public static string Executa(string operacao, string arquivo, string url, X509Certificate2 certificado)
		{
			IPluginSolucao plugin = new plugin_system();
			string resposta = "";
			if (operacao == "versao"){
				string producao = "", homologacao = "";
				plugin.Versao(ref resposta);
				plugin.RetornaURLs(ref producao, ref homologacao);
				return resposta + Environment.NewLine + producao + Environment.NewLine + homologacao;
			}

			object envio;
			using (StreamReader leitor = new StreamReader(arquivo))
				envio = new XmlSerializer(TIPOS[operacao]).Deserialize(leitor);
			switch (operacao){
				case "enviar":
					plugin.BeltaroEnviarLoteRps((BeltaroEnviarLoteRpsEnvio)envio, url, certificado, ref resposta);
					break;
				case "sincrono":
					plugin.BeltaroEnviarLoteRpsSincrono((BeltaroEnviarLoteRpsEnvio)envio, url, certificado, 3, 5, ref resposta);
					break;
				case "consultarlote":
					plugin.BeltaroConsultarLoteRps((BeltaroConsultarLoteRpsEnvio)envio, url, certificado, ref resposta);
					break;
				case "consultarrps":
					plugin.BeltaroConsultarNfseRps((BeltaroConsultarNfseRpsEnvio)envio, url, certificado, ref resposta);
					break;
				case "consultarnfse":
					plugin.BeltaroConsultarNfse((BeltaroConsultarNfseEnvio)envio, url, certificado, ref resposta);
					break;
				default:
					plugin.BeltaroCancelarNfse((BeltaroCancelarNfseEnvio)envio, url, certificado, ref resposta);
					break;
			}
			return resposta;
		}
	}
}

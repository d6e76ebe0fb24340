/*
 * Each test runs one plugin operation through Programa.Executa against a Prefeitura server that
 * the constructor starts on a free loopback port and Dispose stops. xUnit builds a new instance
 * for each test, so every test starts with a server holding no NFS-e. Requests come from the
 * exemplo folder, or from a copy in the test's own folder with one piece of text replaced, so the
 * same sample can target a CPF provider or another RPS number. Results are checked by reading
 * single XML values from the string the plugin returns, or from the NFS-e list that the range
 * query returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using exemplo;
using prefeitura;
using Xunit;

namespace tests
{
	/// <summary>
	/// Uma operação por teste, pelo exemplo que faz a parte da solução, contra o stand-in da SYSTEM
	/// </summary>
	public class OperacoesTestes : Ambiente
	{
		private static readonly XNamespace N = NS;
		private const string CNPJ = "<Cnpj>11222333000181</Cnpj>", CPF = "<Cpf>12345678909</Cpf>";
		private readonly Prefeitura prefeitura;
		private readonly string url;

		public OperacoesTestes()
		{
			// Port 0 lets the system choose a free port, and Stop releases it so that HttpListener
			// can bind to it.
			TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
			livre.Start();
			int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
			livre.Stop();
			url = "http://127.0.0.1:" + porta + "/";
			prefeitura = new Prefeitura(porta);
			prefeitura.Inicia();
		}

		public override void Dispose()
		{
			// Closing the listener makes the server's GetContext throw, which ends its background
			// loop.
			prefeitura.Para();
			base.Dispose();
		}

		private string Executa(string operacao, string arquivo)
		{
			// A file in the test folder is used before the sample, so a modified copy written by
			// the overload below is the one sent.
			return Programa.Executa(operacao, File.Exists(arquivo) ? arquivo : Path.Combine(EXEMPLO, arquivo), url, Certificado);
		}

		/// <summary>Executa a operação com o pedido de exemplo alterado</summary>
		private string Executa(string operacao, string arquivo, string antes, string depois)
		{
			// The copy keeps the sample's name, so every later call in the same test that names
			// this file sends the modified copy.
			File.WriteAllText(arquivo, File.ReadAllText(Path.Combine(EXEMPLO, arquivo)).Replace(antes, depois));
			return Executa(operacao, arquivo);
		}

		private string ConsultaLote(string protocolo)
		{
			// The protocol replaces the PROTOCOLO placeholder in the sample request.
			return Executa("consultarlote", "consultarlote.xml", "PROTOCOLO", protocolo);
		}

		/// <summary>CompNfse que o stand-in devolve na consulta da faixa do exemplo</summary>
		private List<XElement> Faixa()
		{
			// The range in the sample request is used, and the CompNfse elements come back in the
			// order the server stored them.
			return XDocument.Parse(Executa("consultarnfse", "consultarnfse.xml")).Descendants(N + "CompNfse").ToList();
		}

		[Fact]
		public void Versao()
		{
			Assert.StartsWith("8", Programa.Executa("versao", null, null, null));
		}

		[Fact]
		public void EnviarEmiteANfseQueAsConsultasDeLoteEDeRpsDevolvem()
		{
			string protocolo = Valor(Executa("enviar", "enviar.xml"), "Protocolo");
			// The protocol that enviar returns must equal the verification code of the NFS-e that
			// was issued.
			Assert.Equal(Valor(Executa("consultarnfse", "consultarnfse.xml"), "CodigoVerificacao"), protocolo);
			string lote = ConsultaLote(protocolo);
			Assert.Equal("4", Valor(lote, "Situacao"));
			// The server numbers each provider's NFS-e from one, so the first one sent gets number
			// 1.
			Assert.Equal("1", Valor(lote, "Numero"));
			Assert.Equal("1", Valor(Executa("consultarrps", "consultarrps.xml"), "Numero"));
		}

		[Fact]
		public void RpsRepetidoERecusadoEAConsultaDoLoteTrazAMensagem()
		{
			Executa("enviar", "enviar.xml");
			// The server refuses the repeated number and series with E010, but the plugin must
			// still answer with protocol A.1 and report the refusal through the lot query.
			Assert.Equal("A.1", Valor(Executa("enviar", "enviar.xml"), "Protocolo"));
			string lote = ConsultaLote("A.1");
			Assert.Equal("3", Valor(lote, "Situacao"));
			Assert.Equal("E010", Valor(lote, "Codigo"));
		}

		[Fact]
		public void SubstituicaoEmiteNovaNfseECancelaASubstituida()
		{
			File.Copy(Path.Combine(EXEMPLO, "configurador.xml"), "configurador.xml");
			Executa("enviar", "enviar.xml");
			// The substituting NFS-e takes this provider's next number, 2.
			Assert.Equal("2", Valor(ConsultaLote(Valor(Executa("enviar", "substituir.xml"), "Protocolo")), "Numero"));
			List<XElement> notas = Faixa();
			// The first NFS-e in the range is the one that was replaced, and it now carries its
			// cancellation; the new one has none.
			Assert.NotNull(notas[0].Element(N + "NfseCancelamento"));
			Assert.Null(notas[1].Element(N + "NfseCancelamento"));

			// prestador com CPF: o pedido de cancelamento da substituição leva o CPF como Cpf
			Executa("enviar", "enviar.xml", CNPJ, CPF);
			Executa("enviar", "substituir.xml", CNPJ, CPF);
			// The server keeps CPF and CNPJ providers apart, so this query finds only the CPF
			// provider's cancelled NFS-e.
			Assert.NotNull(XDocument.Parse(Executa("consultarnfse", "consultarnfse.xml", CNPJ, CPF)).Descendants(N + "NfseCancelamento").FirstOrDefault());
		}

		[Fact]
		public void FalhaAoGravarOArquivoDoRpsChegaAoChamador()
		{
			// uma pasta com o nome do arquivo do RPS impede gravá-lo depois de a NFS-e ser emitida
			Directory.CreateDirectory("lotes\\11222333000181.2.A");
			Directory.CreateDirectory("lotes\\11222333000181.3.A");
			Executa("enviar", "enviar.xml");
			// Both sends must fail even though the server has already issued the NFS-e.
			Assert.ThrowsAny<Exception>(() => Executa("enviar", "substituir.xml"));
			// Every Numero of 1 in the sample becomes 3, which gives the RPS whose file name is
			// blocked above.
			Assert.ThrowsAny<Exception>(() => Executa("enviar", "enviar.xml", "<Numero>1</Numero>", "<Numero>3</Numero>"));
		}

		[Fact]
		public void EnviarPccSimMandaUmServicoComPisECofinsDoRps()
		{
			// This configurator turns on enviarPCC for the sample CNPJ only.
			File.WriteAllText("configurador.xml", "<configurador><empresa cnpj=\"11222333000181\"><enviarPCC>sim</enviarPCC></empresa></configurador>");
			Executa("enviar", "enviar.xml");
			XElement servico = Faixa()[0].Descendants(N + "Servico").Single();
			Assert.Equal("9.75", Valor(servico.ToString(), "ValorPis"));
			Assert.Equal("45.00", Valor(servico.ToString(), "ValorCofins"));
		}

		[Fact]
		public void SemEnviarPccMandaUmServicoPorItemComPisECofinsZerados()
		{
			Executa("enviar", "enviar.xml");
			List<XElement> servicos = Faixa()[0].Descendants(N + "Servico").ToList();
			// Without PCC, each item becomes its own Servico, so the sample yields two.
			Assert.Equal(2, servicos.Count);
			Assert.All(servicos, s => Assert.Equal("0.00", Valor(s.ToString(), "ValorPis")));
			Assert.All(servicos, s => Assert.Equal("0.00", Valor(s.ToString(), "ValorCofins")));
		}

		[Fact]
		public void ConsultarNfseDevolveANfseDaFaixa()
		{
			Executa("enviar", "enviar.xml");
			XElement nfse = Faixa().Single();
			Assert.Equal("1", Valor(nfse.ToString(), "Numero"));
			Assert.Equal("30.00", Valor(nfse.ToString(), "ValorIss"));
		}

		[Fact]
		public void CancelarCancelaANfseERecusaOSegundoPedido()
		{
			Executa("enviar", "enviar.xml");
			// The sample asks for 202600000000002. The plugin drops the leading year digits, so
			// 202600000000001 reaches the server's NFS-e 1.
			Assert.Contains("<DataHora>", Executa("cancelar", "cancelar.xml", "202600000000002", "202600000000001"));
			// The modified cancelar.xml from the previous call is still in the folder, so this is
			// a second request for the same NFS-e, which gets E079.
			Assert.Equal("E079", Valor(Executa("cancelar", "cancelar.xml"), "Codigo"));
			Assert.NotNull(Faixa()[0].Element(N + "NfseCancelamento"));
		}

		[Fact]
		public void SincronoNaoEImplementado()
		{
			// The synchronous operation answers with a message instead of throwing.
			Assert.Contains("EnviarLoteRpsSincrono não implementada", Executa("sincrono", "enviar.xml"));
		}

		[Fact]
		public void ConsultarLoteComProtocoloDesconhecidoDaCodigo99()
		{
			Assert.Equal("99", Valor(ConsultaLote("DESCONHECIDO"), "Codigo"));
		}
	}
}

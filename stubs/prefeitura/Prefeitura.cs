// STAND-IN: substitui neste ambiente o web service NFS-e da SYSTEM, que não pode ser acessado daqui.
// Não é o serviço da prefeitura: atende em http://127.0.0.1:PORTA/ as quatro operações SOAP 1.1 que o
// plugin chama (GerarNfse, SubstituirNfse, CancelarNfse, ConsultarNfseFaixa), confere cabeçalho e
// assinaturas, guarda em memória as NFS-e que emite e responde no leiaute ABRASF 2.01.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace prefeitura
{
	/// <summary>
	/// Recusa de um pedido, devolvida como MensagemRetorno
	/// </summary>
	class Recusa : Exception
	{
		public readonly string Codigo, Correcao;
		public Recusa(string codigo, string mensagem, string correcao) : base(mensagem)
		{
			Codigo = codigo;
			Correcao = correcao;
		}
	}

	/// <summary>
	/// NFS-e emitida pelo stand-in
	/// </summary>
	class Nota
	{
		public string Prestador, Rps;
		public int Numero;
		public XElement InfNfse, Cancelamento;
	}

	/// <summary>
	/// Stand-in do web service NFS-e da SYSTEM
	/// </summary>
	public class Prefeitura
	{
		private static readonly XNamespace N = "http://www.abrasf.org.br/nfse.xsd";
		private static readonly XNamespace WS = "http://nfse.abrasf.org.br";
		private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string UFS = "11RO12AC13AM14RR15PA16AP17TO21MA22PI23CE24RN25PB26PE27AL28SE29BA31MG32ES33RJ35SP41PR42SC43RS50MS51MT52GO53DF";
		private readonly HttpListener servidor = new HttpListener();
		private readonly List<Nota> notas = new List<Nota>();

		/// <param name="porta">Porta em 127.0.0.1</param>
		public Prefeitura(int porta)
		{
			servidor.Prefixes.Add("http://127.0.0.1:" + porta + "/");
		}

		static void Main(string[] args)
		{
			new Prefeitura(int.Parse(args[0])).Inicia();
			Console.WriteLine("Stand-in da SYSTEM em http://127.0.0.1:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>Começa a atender os pedidos</summary>
		public void Inicia()
		{
			servidor.Start();
			new Thread(Atende) { IsBackground = true }.Start();
		}

		/// <summary>Para de atender</summary>
		public void Para()
		{
			servidor.Close();
		}

		private void Atende()
		{
			while (true){
				HttpListenerContext contexto;
				try{
					contexto = servidor.GetContext();
				}catch(Exception){
					return;
				}
				XElement resposta;
				try{
					XElement operacao = XDocument.Load(contexto.Request.InputStream).Root.Element(SOAP + "Body").Elements().First();
					string cabecalho = (string)operacao.Elements().First(e => e.Name.LocalName == "nfseCabecMsg");
					string dados = (string)operacao.Elements().First(e => e.Name.LocalName == "nfseDadosMsg");
					string saida;
					lock (notas)
						saida = Responde(operacao.Name.LocalName, cabecalho, dados);
					resposta = new XElement(WS + (operacao.Name.LocalName + "Response"), new XElement(WS + "outputXML", saida));
					contexto.Response.StatusCode = 200;
				}catch(Exception ex){
					resposta = new XElement(SOAP + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message));
					contexto.Response.StatusCode = 500;
				}
				XElement envelope = new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP), new XElement(SOAP + "Body", resposta));
				byte[] corpo = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
				contexto.Response.ContentType = "text/xml; charset=utf-8";
				contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
				contexto.Response.Close();
			}
		}

		/// <summary>
		/// Executa a operação e devolve o XML de resposta, ou a ListaMensagemRetorno da recusa
		/// </summary>
		private string Responde(string operacao, string cabecalho, string dados)
		{
			string raiz = operacao + "Resposta";
			try{
				ConfereCabecalho(cabecalho);
				ConfereAssinaturas(dados);
				XElement envio = XElement.Parse(dados);
				return new XElement(N + raiz, Executa(operacao, envio)).ToString(SaveOptions.DisableFormatting);
			}catch(Recusa recusa){
				return new XElement(N + raiz, new XElement(N + "ListaMensagemRetorno", new XElement(N + "MensagemRetorno",
					new XElement(N + "Codigo", recusa.Codigo), new XElement(N + "Mensagem", recusa.Message),
					new XElement(N + "Correcao", recusa.Correcao)))).ToString(SaveOptions.DisableFormatting);
			}
		}

		private object Executa(string operacao, XElement envio)
		{
			switch (operacao){
				case "GerarNfse":
					return new XElement(N + "ListaNfse", CompNfse(Emite(envio.Element(N + "Rps"))));
				case "SubstituirNfse":
					XElement substituicao = envio.Element(N + "SubstituicaoNfse");
					Nota substituida = Busca(substituicao.Element(N + "Pedido"));
					Nota substituidora = Emite(substituicao.Element(N + "Rps"));
					Cancela(substituida, substituicao.Element(N + "Pedido"));
					substituidora.InfNfse.Element(N + "DataEmissao").AddAfterSelf(new XElement(N + "NfseSubstituida", substituida.Numero));
					return new XElement(N + "RetSubstituicao",
						new XElement(N + "NfseSubstituida", CompNfse(substituida)),
						new XElement(N + "NfseSubstituidora", CompNfse(substituidora)));
				case "CancelarNfse":
					Nota nota = Busca(envio.Element(N + "Pedido"));
					Cancela(nota, envio.Element(N + "Pedido"));
					return new XElement(N + "RetCancelamento", nota.Cancelamento);
				case "ConsultarNfseFaixa":
					string prestador = Documento(envio.Element(N + "Prestador"));
					XElement faixa = envio.Element(N + "Faixa");
					long inicial = (long)faixa.Element(N + "NumeroNfseInicial");
					long final = (long)faixa.Element(N + "NumeroNfseFinal");
					List<XElement> lista = notas.Where(n => n.Prestador == prestador && n.Numero >= inicial && n.Numero <= final)
						.Skip(((int)envio.Element(N + "Pagina") - 1) * 50).Take(50).Select(CompNfse).ToList();
					if (lista.Count == 0)
						throw new Recusa("E080", "Nenhuma NFS-e do prestador na faixa " + inicial + " a " + final, "Informe uma faixa com NFS-e emitidas");
					return new XElement(N + "ListaNfse", lista);
				default:
					throw new Exception("Operação " + operacao + " não atendida");
			}
		}

		private static void ConfereCabecalho(string cabecalho)
		{
			try{
				if (XDocument.Parse(cabecalho).Descendants().Any(e => e.Name.LocalName == "versaoDados")) return;
			}catch(XmlException ex){
				throw new Recusa("E001", "Cabeçalho não é XML bem formado: " + ex.Message, "Envie o cabeçalho com versaoDados");
			}
			throw new Recusa("E001", "Cabeçalho sem versaoDados", "Envie o cabeçalho com versaoDados");
		}

		private static void ConfereAssinaturas(string dados)
		{
			XmlDocument documento = new XmlDocument { PreserveWhitespace = true };
			documento.LoadXml(dados);
			foreach (XmlElement assinatura in documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)){
				SignedXml verificador = new SignedXml(documento);
				verificador.LoadXml(assinatura);
				if (!verificador.CheckSignature())
					throw new Recusa("E002", "Assinatura inválida", "Assine o elemento com o certificado do prestador sem alterá-lo depois");
			}
		}

		/// <summary>Tipo e número do documento do elemento CpfCnpj filho: um CPF não é o CNPJ de mesmos dígitos</summary>
		private static string Documento(XElement pai)
		{
			XElement documento = pai.Element(N + "CpfCnpj").Elements().First();
			return documento.Name.LocalName + " " + documento.Value;
		}

		/// <summary>
		/// Emite a NFS-e da declaração recebida: próximo número do prestador, código de verificação e valores
		/// </summary>
		private Nota Emite(XElement declaracao)
		{
			XElement inf = declaracao.Element(N + "InfDeclaracaoPrestacaoServico");
			XElement identificacao = inf.Element(N + "Rps").Element(N + "IdentificacaoRps");
			Nota nota = new Nota { Prestador = Documento(inf.Element(N + "Prestador")) };
			nota.Rps = (string)identificacao.Element(N + "Numero") + "/" + (string)identificacao.Element(N + "Serie");
			if (notas.Any(n => n.Prestador == nota.Prestador && n.Rps == nota.Rps))
				throw new Recusa("E010", "RPS " + nota.Rps + " já convertido em NFS-e", "Envie o RPS com outro número");
			nota.Numero = notas.Count(n => n.Prestador == nota.Prestador) + 1;

			decimal baseCalculo = 0, aliquota = 0, iss = 0, liquido = 0;
			foreach (XElement servico in inf.Elements(N + "Servico")){
				XElement valores = servico.Element(N + "Valores");
				Func<string, decimal> valor = nome => (decimal?)valores.Element(N + nome) ?? 0;
				aliquota = valor("Aliquota");
				decimal baseServico = valor("ValorServicos") - valor("ValorDeducoes") - valor("DescontoIncondicionado");
				decimal issServico = decimal.Round(baseServico * aliquota / 100, 2);
				baseCalculo += baseServico;
				iss += issServico;
				liquido += valor("ValorServicos") - valor("ValorPis") - valor("ValorCofins") - valor("ValorInss") - valor("ValorIr")
					- valor("ValorCsll") - valor("OutrasRetencoes") - valor("DescontoIncondicionado") - valor("DescontoCondicionado")
					- ((int)servico.Element(N + "IssRetido") == 1 ? issServico : 0);
			}
			int municipio = (int)inf.Element(N + "Servico").Element(N + "CodigoMunicipio");
			int uf = UFS.IndexOf(municipio.ToString().Substring(0, 2));
			nota.InfNfse = new XElement(N + "InfNfse",
				new XElement(N + "Numero", nota.Numero),
				new XElement(N + "CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper()),
				new XElement(N + "DataEmissao", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")),
				new XElement(N + "ValoresNfse", new XElement(N + "BaseCalculo", baseCalculo), new XElement(N + "Aliquota", aliquota),
					new XElement(N + "ValorIss", iss), new XElement(N + "ValorLiquidoNfse", liquido)),
				new XElement(N + "PrestadorServico", new XElement(N + "IdentificacaoPrestador", inf.Element(N + "Prestador").Elements())),
				new XElement(N + "OrgaoGerador", new XElement(N + "CodigoMunicipio", municipio), new XElement(N + "Uf", uf < 0 ? "" : UFS.Substring(uf + 2, 2))),
				new XElement(N + "DeclaracaoPrestacaoServico", declaracao.Elements()));
			notas.Add(nota);
			return nota;
		}

		/// <summary>
		/// NFS-e do pedido de cancelamento; recusa a desconhecida e a já cancelada
		/// </summary>
		private Nota Busca(XElement pedido)
		{
			XElement identificacao = pedido.Element(N + "InfPedidoCancelamento").Element(N + "IdentificacaoNfse");
			string numero = (string)identificacao.Element(N + "Numero");
			string prestador = Documento(identificacao);
			Nota nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Numero.ToString() == numero);
			if (nota == null)
				throw new Recusa("E078", "NFS-e " + numero + " não encontrada para o prestador", "Informe o número de uma NFS-e emitida");
			if (nota.Cancelamento != null)
				throw new Recusa("E079", "NFS-e " + numero + " já está cancelada", "Informe uma NFS-e não cancelada");
			return nota;
		}

		private static void Cancela(Nota nota, XElement pedido)
		{
			nota.Cancelamento = new XElement(N + "NfseCancelamento", new XElement(N + "Confirmacao",
				new XElement(N + "Pedido", pedido.Elements()), new XElement(N + "DataHora", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"))));
		}

		private static XElement CompNfse(Nota nota)
		{
			return new XElement(N + "CompNfse", new XElement(N + "Nfse", new XAttribute("versao", "2.01"), nota.InfNfse), nota.Cancelamento);
		}
	}
}

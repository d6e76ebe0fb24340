/*
 * These tests check, without any server, the pieces the operations rely on: XML signing and
 * verification, validation against nfse_system.xsd, lookups in configurador.xml, and
 * plugin_system's conversion of SYSTEM responses into the common types. GerarNfseAssinado reads
 * the sample with XmlSerializer, converts it with the plugin and signs
 * InfDeclaracaoPrestacaoServico; the signature and schema tests both start from its result. The
 * converter tests wrap the literal NFSE and MENSAGEM strings in each response root and check the
 * same fields through ConfereNfse.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;
using Funcoes;
using nfsecomum;
using nfsetipos;
using plugins;
using Xunit;

namespace tests
{
	/// <summary>
	/// Regras das partes em que as operações se apoiam: assinatura, schema, configurador e conversões
	/// </summary>
	public class RegrasTestes : Ambiente
	{
		/// <summary>
		/// The values are consistent with each other: ISS is 1000.00 × 2% = 20.00 and is not
		/// withheld (IssRetido 2), so the net value is 1000.00 − 6.50 PIS − 30.00 COFINS = 963.50.
		/// The elements have no namespace of their own, so they take the default xmlns of the root
		/// they are placed in.
		/// </summary>
		private const string NFSE = "<CompNfse><Nfse versao=\"2.01\"><InfNfse Id=\"nfse7\"><Numero>202600000000007</Numero>" +
			"<CodigoVerificacao>AB12CD34</CodigoVerificacao><DataEmissao>2026-12-01T10:20:30</DataEmissao>" +
			"<ValoresNfse><BaseCalculo>1000.00</BaseCalculo><Aliquota>2.00</Aliquota><ValorIss>20.00</ValorIss><ValorLiquidoNfse>963.50</ValorLiquidoNfse></ValoresNfse>" +
			"<PrestadorServico><IdentificacaoPrestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj></IdentificacaoPrestador><RazaoSocial>Prestadora Ltda</RazaoSocial>" +
			"<Endereco><Endereco>Av. Paulista</Endereco><Numero>1000</Numero><Bairro>Bela Vista</Bairro><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf><CodigoPais>1058</CodigoPais><Cep>01310100</Cep></Endereco></PrestadorServico>" +
			"<OrgaoGerador><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf></OrgaoGerador>" +
			"<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>7</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
			"<DataEmissao>2026-12-01</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-01</Competencia>" +
			"<Servico><Valores><ValorServicos>1000.00</ValorServicos><ValorPis>6.50</ValorPis><ValorCofins>30.00</ValorCofins></Valores><IssRetido>2</IssRetido>" +
			"<ItemListaServico>01.07</ItemListaServico><Discriminacao>Suporte</Discriminacao><CodigoMunicipio>3550308</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico>" +
			"<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj></Prestador><Tomador><IdentificacaoTomador><CpfCnpj><Cpf>12345678909</Cpf></CpfCnpj></IdentificacaoTomador>" +
			"<RazaoSocial>Maria Souza</RazaoSocial><Endereco><Endereco>Rua B</Endereco><CodigoMunicipio>3304557</CodigoMunicipio><Uf>RJ</Uf><Cep>20040002</Cep></Endereco></Tomador>" +
			"<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
		/// <summary>
		/// This holds a single message, and it is reused under all three response roots.
		/// </summary>
		private const string MENSAGEM = "<ListaMensagemRetorno><MensagemRetorno><Codigo>E4</Codigo><Mensagem>Nenhuma NFS-e</Mensagem><Correcao>Confira</Correcao></MensagemRetorno></ListaMensagemRetorno>";

		/// <summary>
		/// xUnit creates a new plugin for each test.
		/// </summary>
		private readonly plugin_system plugin = new plugin_system();

		/// <summary>GerarNfseEnvio do pedido de exemplo, convertido pelo plugin e assinado</summary>
		private XmlDocument GerarNfseAssinado()
		{
			BeltaroEnviarLoteRpsEnvio envio = Le<BeltaroEnviarLoteRpsEnvio>(File.ReadAllText(Path.Combine(EXEMPLO, "enviar.xml")));
			StringWriter texto = new StringWriter();
			// The converter receives both the inner EnviarLoteRpsEnvio and the whole envelope. The
			// result is serialized as GerarNfseEnvio so that it can be signed as XML.
			new XmlSerializer(typeof(nfse_system.GerarNfseEnvio)).Serialize(texto, plugin.ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio));
			XmlDocument documento = new XmlDocument();
			documento.LoadXml(texto.ToString());
			// The element is located through its Id attribute. Because the document is passed by
			// ref, the signed result is what gets returned.
			AssinadorXml.AssinaXML(Certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref documento);
			return documento;
		}

		private static bool Confere(XmlDocument documento)
		{
			SignedXml verificador = new SignedXml(documento);
			// Only the first Signature is checked. CheckSignature with no argument uses the key
			// carried in the signature's KeyInfo, so a pass shows the data is unchanged since
			// signing, not which certificate signed it.
			verificador.LoadXml((XmlElement)documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
			return verificador.CheckSignature();
		}

		[Fact]
		public void AssinaturaFicaAposOElementoEConfereAteOValorMudar()
		{
			XmlDocument documento = GerarNfseAssinado();
			// The Signature element must come directly after the signed element, as its next
			// sibling.
			Assert.Equal("Signature", documento.GetElementsByTagName("InfDeclaracaoPrestacaoServico")[0].NextSibling.LocalName);
			Assert.True(Confere(documento));
			documento.GetElementsByTagName("ValorServicos")[0].InnerText = "9999.00";
			// ValorServicos lies inside the signed element, so changing it breaks the digest.
			Assert.False(Confere(documento));
		}

		[Fact]
		public void SchemaAceitaOGerarAssinadoERecusaOQueNaoTemCompetencia()
		{
			XmlDocument documento = GerarNfseAssinado();
			// The valid signed document must pass without throwing.
			ValidadorXml.ValidaXML(NS, "nfse_system.xsd", documento);
			XmlNode competencia = documento.GetElementsByTagName("Competencia")[0];
			competencia.ParentNode.RemoveChild(competencia);
			Exception erro = Assert.ThrowsAny<Exception>(() => ValidadorXml.ValidaXML(NS, "nfse_system.xsd", documento));
			Assert.Contains("Competencia", erro.Message);
			// The validator also writes the error to nfse.log in the current folder, which is this
			// test's own folder.
			Assert.Contains("Competencia", File.ReadAllText("nfse.log"));
		}

		[Fact]
		public void ConfiguradorDaOValorDaEmpresaOuVazio()
		{
			// The new test folder has no configurador.xml, so the lookup gives an empty string.
			Assert.Equal("", FunGenericas.BuscaComplementosConfigurador("11222333000181", "SerieNFSe"));
			File.Copy(Path.Combine(EXEMPLO, "configurador.xml"), "configurador.xml");
			Assert.Equal("A", FunGenericas.BuscaComplementosConfigurador("11222333000181", "SerieNFSe"));
			// Both an unknown CNPJ and an unknown key give an empty string instead of an error.
			Assert.Equal("", FunGenericas.BuscaComplementosConfigurador("99888777000166", "SerieNFSe"));
			Assert.Equal("", FunGenericas.BuscaComplementosConfigurador("11222333000181", "outra"));
		}

		/// <summary>
		/// These checks cover each part of the conversion. The date and time string becomes a
		/// DateTime, the Endereco under PrestadorServico lands in EnderecoPrestadorServico, and the
		/// taker's CpfCnpj keeps Cpf as its choice.
		/// </summary>
		private static void ConfereNfse(tcCompNfse comp)
		{
			tcInfNfse nfse = comp.Nfse.InfNfse;
			Assert.Equal("202600000000007", nfse.Numero);
			Assert.Equal("AB12CD34", nfse.CodigoVerificacao);
			Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30), nfse.DataEmissao);
			Assert.Equal(963.50M, nfse.ValoresNfse.ValorLiquidoNfse);
			Assert.Equal("01310100", nfse.EnderecoPrestadorServico.Cep);
			Assert.Equal(1058, nfse.EnderecoPrestadorServico.CodigoPais);
			Assert.Equal("SP", nfse.OrgaoGerador.Uf);
			tcInfDeclaracaoPrestacaoServico declaracao = nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			Assert.Equal("7", declaracao.Rps.IdentificacaoRps.Numero);
			Assert.Equal(6.50M, declaracao.Servico.Valores.ValorPis);
			Assert.Equal(ItemChoiceType.Cpf, declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName);
			Assert.Equal("20040002", declaracao.Tomador.Endereco.Cep);
		}

		[Fact]
		public void ConversoresDevolvemANfseDaResposta()
		{
			ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(Le<nfse_system.ConsultarLoteRpsResposta>(
				"<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>4</Situacao><ListaNfse>" + NFSE + "</ListaNfse></ConsultarLoteRpsResposta>"));
			Assert.Equal(4, lote.Situacao);
			// Situacao 4 carries the NFS-e list, so Item must hold a
			// ConsultarLoteRpsRespostaListaNfse.
			ConfereNfse(((ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse[0]);

			ConfereNfse((tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(Le<nfse_system.ConsultarNfseRpsResposta>(
				"<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + NFSE + "</ConsultarNfseRpsResposta>")).Item);

			ConfereNfse(((ConsultarNfseFaixaRespostaListaNfse)plugin.ConverteConsultarNfseResposta(Le<nfse_system.ConsultarNfseFaixaResposta>(
				"<ConsultarNfseFaixaResposta xmlns=\"" + NS + "\"><ListaNfse>" + NFSE + "</ListaNfse></ConsultarNfseFaixaResposta>")).Item).CompNfse[0]);

			// The pattern appears only in the declaration's Prestador, because PrestadorServico
			// wraps its CpfCnpj in IdentificacaoPrestador. Only that part therefore turns into a
			// CPF.
			tcCompNfse comp = (tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(Le<nfse_system.ConsultarNfseRpsResposta>("<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" +
				NFSE.Replace("<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj>", "<Prestador><CpfCnpj><Cpf>12345678909</Cpf>") + "</ConsultarNfseRpsResposta>")).Item;
			Assert.Equal(ItemChoiceType.Cpf, comp.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName);
		}

		[Fact]
		public void ConversoresDevolvemAsMensagensDaResposta()
		{
			ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(Le<nfse_system.ConsultarLoteRpsResposta>(
				"<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>3</Situacao><ListaMensagemRetornoLote><MensagemRetorno><IdentificacaoRps>" +
				"<Numero>7</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><Codigo>E10</Codigo><Mensagem>RPS já informado</Mensagem></MensagemRetorno></ListaMensagemRetornoLote></ConsultarLoteRpsResposta>"));
			// A lot refusal comes as ListaMensagemRetornoLote, whose messages also carry the RPS
			// identification.
			tcMensagemRetornoLote mensagemLote = ((ListaMensagemRetornoLote)lote.Item).MensagemRetorno[0];
			Assert.Equal(3, lote.Situacao);
			Assert.Equal("7", mensagemLote.IdentificacaoRps.Numero);
			Assert.Equal("E10", mensagemLote.Codigo);

			object[] itens = {
				plugin.ConverteConsultarLoteRpsResposta(Le<nfse_system.ConsultarLoteRpsResposta>("<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>3</Situacao>" + MENSAGEM + "</ConsultarLoteRpsResposta>")).Item,
				plugin.ConverteConsultarNfseRpsResposta(Le<nfse_system.ConsultarNfseRpsResposta>("<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + MENSAGEM + "</ConsultarNfseRpsResposta>")).Item,
				plugin.ConverteConsultarNfseResposta(Le<nfse_system.ConsultarNfseFaixaResposta>("<ConsultarNfseFaixaResposta xmlns=\"" + NS + "\">" + MENSAGEM + "</ConsultarNfseFaixaResposta>")).Item };
			foreach (object item in itens){
				// In all three responses a bare message list must become a ListaMensagemRetorno
				// with the same code, text and correction.
				tcMensagemRetorno mensagem = ((ListaMensagemRetorno)item).MensagemRetorno[0];
				Assert.Equal("E4", mensagem.Codigo);
				Assert.Equal("Nenhuma NFS-e", mensagem.Mensagem);
				Assert.Equal("Confira", mensagem.Correcao);
			}
		}

		[Fact]
		public void NumeroDaNfsePerdeOAnoDaFrente()
		{
			// The year 2026 and the zeros after it are dropped, leaving 7, while a short number
			// such as 123 comes back unchanged.
			Assert.Equal("7", plugin.retornaNumeroNfse("202600000000007"));
			Assert.Equal("123", plugin.retornaNumeroNfse("123"));
		}
	}
}

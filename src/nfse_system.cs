using System;
using System.Xml.Serialization;

// Tipos da SYSTEM, como o seu schema os define, gravados no namespace ABRASF
// http://www.abrasf.org.br/nfse.xsd; os envios seguem src/nfse_system.xsd, as respostas o leiaute ABRASF 2.01
namespace nfse_system
{
	/// <summary>Escolha entre CNPJ e CPF</summary>
	public enum ItemChoiceType { Cnpj, Cpf }

	/// <summary>CNPJ ou CPF</summary>
	public class tcCpfCnpj
	{
		[XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore] public ItemChoiceType ItemElementName;
	}

	/// <summary>Endereço</summary>
	public class tcEndereco
	{
		public string Endereco;
		public string Numero;
		public string Complemento;
		public string Bairro;
		public int CodigoMunicipio;
		[XmlIgnore] public bool CodigoMunicipioSpecified;
		public string Uf;
		public string CodigoPais;
		public string Cep;
	}

	/// <summary>Contato</summary>
	public class tcContato
	{
		public string Telefone;
		public string Email;
	}

	/// <summary>Identificação do tomador</summary>
	public class tcIdentificacaoTomador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	/// <summary>Dados do tomador</summary>
	public class tcDadosTomador
	{
		public tcIdentificacaoTomador IdentificacaoTomador;
		public string RazaoSocial;
		public tcEndereco Endereco;
		public tcContato Contato;
	}

	/// <summary>Identificação do prestador</summary>
	public class tcIdentificacaoPrestador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	/// <summary>Dados do prestador na NFS-e</summary>
	public class tcDadosPrestador
	{
		public tcEndereco Endereco;
	}

	/// <summary>Dados do intermediário (o plugin não os envia)</summary>
	public class tcDadosIntermediario { }

	/// <summary>Identificação do RPS</summary>
	public class tcIdentificacaoRps
	{
		public string Numero;
		public string Serie;
		public sbyte Tipo;
	}

	/// <summary>Dados do RPS</summary>
	public class tcInfRps
	{
		[XmlAttribute] public string Id;
		public tcIdentificacaoRps IdentificacaoRps;
		[XmlElement(DataType = "date")] public DateTime DataEmissao;
		public sbyte Status;
		public tcIdentificacaoRps RpsSubstituido;
	}

	/// <summary>Valores declarados do serviço</summary>
	public class tcValoresDeclaracaoServico
	{
		public decimal ValorServicos;
		public decimal ValorDeducoes;
		[XmlIgnore] public bool ValorDeducoesSpecified;
		public decimal ValorPis;
		[XmlIgnore] public bool ValorPisSpecified;
		public decimal ValorCofins;
		[XmlIgnore] public bool ValorCofinsSpecified;
		public decimal ValorInss;
		[XmlIgnore] public bool ValorInssSpecified;
		public decimal ValorIr;
		[XmlIgnore] public bool ValorIrSpecified;
		public decimal ValorCsll;
		[XmlIgnore] public bool ValorCsllSpecified;
		public decimal OutrasRetencoes;
		[XmlIgnore] public bool OutrasRetencoesSpecified;
		public decimal ValorIss;
		[XmlIgnore] public bool ValorIssSpecified;
		public decimal Aliquota;
		[XmlIgnore] public bool AliquotaSpecified;
		public decimal DescontoIncondicionado;
		[XmlIgnore] public bool DescontoIncondicionadoSpecified;
		public decimal DescontoCondicionado;
		[XmlIgnore] public bool DescontoCondicionadoSpecified;
	}

	/// <summary>Dados do serviço</summary>
	public class tcDadosServico
	{
		public tcValoresDeclaracaoServico Valores;
		public sbyte IssRetido;
		public sbyte ResponsavelRetencao;
		[XmlIgnore] public bool ResponsavelRetencaoSpecified;
		public string ItemListaServico;
		public int CodigoCnae;
		[XmlIgnore] public bool CodigoCnaeSpecified;
		public string CodigoTributacaoMunicipio;
		public string Discriminacao;
		public int CodigoMunicipio;
		public string CodigoPais;
		public sbyte ExigibilidadeISS;
		public int MunicipioIncidencia;
		[XmlIgnore] public bool MunicipioIncidenciaSpecified;
		public string NumeroProcesso;
	}

	/// <summary>Declaração da prestação do serviço, com um ou mais serviços</summary>
	public class tcInfDeclaracaoPrestacaoServico
	{
		[XmlAttribute] public string Id;
		public tcInfRps Rps;
		[XmlElement(DataType = "date")] public DateTime Competencia;
		[XmlElement("Servico")] public tcDadosServico[] Servico;
		public tcIdentificacaoPrestador Prestador;
		public tcDadosTomador Tomador;
		public tcDadosIntermediario Intermediario;
		public sbyte RegimeEspecialTributacao;
		[XmlIgnore] public bool RegimeEspecialTributacaoSpecified;
		public sbyte OptanteSimplesNacional;
		public sbyte IncentivoFiscal;
	}

	/// <summary>Declaração da prestação do serviço (RPS)</summary>
	public class tcDeclaracaoPrestacaoServico
	{
		public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
	}

	/// <summary>Identificação da NFS-e</summary>
	public class tcIdentificacaoNfse
	{
		public string Numero;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		public int CodigoMunicipio;
	}

	/// <summary>Dados do pedido de cancelamento</summary>
	public class tcInfPedidoCancelamento
	{
		[XmlAttribute] public string Id;
		public tcIdentificacaoNfse IdentificacaoNfse;
		public sbyte CodigoCancelamento;
		[XmlIgnore] public bool CodigoCancelamentoSpecified;
	}

	/// <summary>Pedido de cancelamento</summary>
	public class tcPedidoCancelamento
	{
		public tcInfPedidoCancelamento InfPedidoCancelamento;
	}

	/// <summary>Geração de NFS-e</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class GerarNfseEnvio
	{
		public tcDeclaracaoPrestacaoServico Rps;
	}

	/// <summary>Pedido de cancelamento e RPS substituto</summary>
	public class SubstituirNfseEnvioSubstituicaoNfse
	{
		public tcPedidoCancelamento Pedido;
		public tcDeclaracaoPrestacaoServico Rps;
	}

	/// <summary>Substituição de NFS-e</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class SubstituirNfseEnvio
	{
		public SubstituirNfseEnvioSubstituicaoNfse SubstituicaoNfse;
	}

	/// <summary>Faixa de números de NFS-e</summary>
	public class ConsultarNfseFaixaEnvioFaixa
	{
		public string NumeroNfseInicial;
		public string NumeroNfseFinal;
	}

	/// <summary>Consulta de NFS-e por faixa</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseFaixaEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public ConsultarNfseFaixaEnvioFaixa Faixa;
		public string Pagina;
	}

	/// <summary>Cancelamento de NFS-e</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class CancelarNfseEnvio
	{
		public tcPedidoCancelamento Pedido;
	}

	/// <summary>Consulta de lote de RPS</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarLoteRpsEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public string Protocolo;
	}

	/// <summary>Consulta de NFS-e por RPS</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseRpsEnvio
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public tcIdentificacaoPrestador Prestador;
	}

	/// <summary>Mensagem de retorno</summary>
	public class tcMensagemRetorno
	{
		public string Codigo;
		public string Mensagem;
		public string Correcao;
	}

	/// <summary>Mensagem de retorno de um RPS do lote</summary>
	public class tcMensagemRetornoLote
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public string Codigo;
		public string Mensagem;
	}

	/// <summary>Lista de mensagens de retorno</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ListaMensagemRetorno
	{
		[XmlElement("MensagemRetorno")] public tcMensagemRetorno[] MensagemRetorno;
	}

	/// <summary>Lista de mensagens de retorno do lote</summary>
	public class ListaMensagemRetornoLote
	{
		[XmlElement("MensagemRetorno")] public tcMensagemRetornoLote[] MensagemRetorno;
	}

	/// <summary>Valores da NFS-e</summary>
	public class tcValoresNfse
	{
		public decimal BaseCalculo;
		[XmlIgnore] public bool BaseCalculoSpecified;
		public decimal Aliquota;
		[XmlIgnore] public bool AliquotaSpecified;
		public decimal ValorIss;
		[XmlIgnore] public bool ValorIssSpecified;
		public decimal ValorLiquidoNfse;
	}

	/// <summary>Órgão gerador da NFS-e</summary>
	public class tcIdentificacaoOrgaoGerador
	{
		public int CodigoMunicipio;
		public string Uf;
	}

	/// <summary>Dados da NFS-e</summary>
	public class tcInfNfse
	{
		[XmlAttribute] public string Id;
		public string Numero;
		public string CodigoVerificacao;
		public DateTime DataEmissao;
		public tcValoresNfse ValoresNfse;
		public decimal ValorCredito;
		[XmlIgnore] public bool ValorCreditoSpecified;
		public tcDadosPrestador PrestadorServico;
		public tcIdentificacaoOrgaoGerador OrgaoGerador;
		public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
	}

	/// <summary>NFS-e</summary>
	public class tcNfse
	{
		public tcInfNfse InfNfse;
	}

	/// <summary>NFS-e completa</summary>
	public class tcCompNfse
	{
		public tcNfse Nfse;
	}

	/// <summary>NFS-e gerada</summary>
	public class GerarNfseRespostaListaNfse
	{
		public tcCompNfse CompNfse;
	}

	/// <summary>Resposta da geração de NFS-e</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class GerarNfseResposta
	{
		[XmlElement("ListaNfse", typeof(GerarNfseRespostaListaNfse))]
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		public object Item;
	}

	/// <summary>Lista de NFS-e do lote</summary>
	public class ConsultarLoteRpsRespostaListaNfse
	{
		[XmlElement("CompNfse")] public tcCompNfse[] CompNfse;
	}

	/// <summary>Resposta da consulta de lote</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarLoteRpsResposta
	{
		public sbyte Situacao;
		[XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		[XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
		public object Item;
	}

	/// <summary>Resposta da consulta de NFS-e por RPS</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseRpsResposta
	{
		[XmlElement("CompNfse", typeof(tcCompNfse))]
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		public object Item;
	}

	/// <summary>Lista de NFS-e da faixa</summary>
	public class ConsultarNfseFaixaRespostaListaNfse
	{
		[XmlElement("CompNfse")] public tcCompNfse[] CompNfse;
	}

	/// <summary>Resposta da consulta de NFS-e por faixa</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseFaixaResposta
	{
		[XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		public object Item;
	}

	/// <summary>Resposta do cancelamento (o plugin devolve a resposta como texto)</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class CancelarNfseResposta { }
}

using System;
using System.Xml.Serialization;

// Tipos da solução no leiaute ABRASF 2.01 (namespace http://www.abrasf.org.br/nfse.xsd),
// lidos e gravados com XmlSerializer
namespace nfsetipos
{
	/// <summary>Escolha entre CNPJ e CPF</summary>
	public enum ItemChoiceType { Cnpj, Cpf }

	/// <summary>Elementos da resposta do envio de lote</summary>
	public enum ItemsChoiceType3 { ListaMensagemRetorno, NumeroLote, DataRecebimento, Protocolo }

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
		public int CodigoPais;
		[XmlIgnore] public bool CodigoPaisSpecified;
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

	/// <summary>Dados do intermediário (o plugin não os envia)</summary>
	public class tcDadosIntermediario { }

	/// <summary>Dados da construção civil (o plugin não os envia)</summary>
	public class tcDadosConstrucaoCivil { }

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
		public DateTime DataEmissao;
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

	/// <summary>Declaração da prestação do serviço</summary>
	public class tcInfDeclaracaoPrestacaoServico
	{
		public tcInfRps Rps;
		public DateTime Competencia;
		public tcDadosServico Servico;
		public tcIdentificacaoPrestador Prestador;
		public tcDadosTomador Tomador;
		public tcDadosIntermediario Intermediario;
		public tcDadosConstrucaoCivil ConstrucaoCivil;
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

	/// <summary>Lote de RPS</summary>
	public class tcLoteRps
	{
		[XmlAttribute] public string Id;
		public string NumeroLote;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		[XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
	}

	/// <summary>Envio de lote de RPS</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class EnviarLoteRpsEnvio
	{
		public tcLoteRps LoteRps;
	}

	/// <summary>Complemento do RPS enviado pela solução</summary>
	public class BeltaroEnviarLoteRpsEnvioComplementoRps
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public string Observacao;
		public string NomeMunicipioTomador;
	}

	/// <summary>Serviço do RPS, um por item da nota</summary>
	public class BeltaroEnviarLoteRpsEnvioComplementoServicos
	{
		public tcDadosServico Servico;
	}

	/// <summary>Envio de lote da solução: o lote ABRASF com os complementos</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class BeltaroEnviarLoteRpsEnvio
	{
		public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
		[XmlElement("ComplementoRps")] public BeltaroEnviarLoteRpsEnvioComplementoRps[] ComplementoRps;
		[XmlElement("ComplementoServicos")] public BeltaroEnviarLoteRpsEnvioComplementoServicos[] ComplementoServicos;
	}

	/// <summary>Consulta de lote de RPS</summary>
	public class ConsultarLoteRpsEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public string Protocolo;
	}

	/// <summary>Consulta de lote da solução</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class BeltaroConsultarLoteRpsEnvio
	{
		public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
	}

	/// <summary>Consulta de NFS-e por RPS</summary>
	public class ConsultarNfseRpsEnvio
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public tcIdentificacaoPrestador Prestador;
	}

	/// <summary>Consulta de NFS-e por RPS da solução</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class BeltaroConsultarNfseRpsEnvio
	{
		public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
	}

	/// <summary>Faixa de números de NFS-e</summary>
	public class ConsultarNfseFaixaEnvioFaixa
	{
		public string NumeroNfseInicial;
		public string NumeroNfseFinal;
	}

	/// <summary>Consulta de NFS-e por faixa</summary>
	public class ConsultarNfseFaixaEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public ConsultarNfseFaixaEnvioFaixa Faixa;
		public string Pagina;
	}

	/// <summary>Consulta de NFS-e por faixa da solução</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class BeltaroConsultarNfseEnvio
	{
		public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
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
	}

	/// <summary>Pedido de cancelamento</summary>
	public class tcPedidoCancelamento
	{
		public tcInfPedidoCancelamento InfPedidoCancelamento;
	}

	/// <summary>Cancelamento de NFS-e</summary>
	public class CancelarNfseEnvio
	{
		public tcPedidoCancelamento Pedido;
	}

	/// <summary>Cancelamento de NFS-e da solução</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class BeltaroCancelarNfseEnvio
	{
		public CancelarNfseEnvio CancelarNfseEnvio;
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
		public string NfseSubstituida;
		public string OutrasInformacoes;
		public tcValoresNfse ValoresNfse;
		public decimal ValorCredito;
		[XmlIgnore] public bool ValorCreditoSpecified;
		public tcEndereco EnderecoPrestadorServico;
		public tcIdentificacaoOrgaoGerador OrgaoGerador;
		public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
	}

	/// <summary>NFS-e</summary>
	public class tcNfse
	{
		[XmlAttribute] public string versao;
		public tcInfNfse InfNfse;
	}

	/// <summary>NFS-e completa</summary>
	public class tcCompNfse
	{
		public tcNfse Nfse;
	}

	/// <summary>Resposta do envio de lote</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class EnviarLoteRpsResposta
	{
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		[XmlElement("NumeroLote", typeof(string))]
		[XmlElement("DataRecebimento", typeof(DateTime))]
		[XmlElement("Protocolo", typeof(string))]
		[XmlChoiceIdentifier("ItemsElementName")]
		public object[] Items;
		[XmlIgnore] public ItemsChoiceType3[] ItemsElementName;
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

	/// <summary>Resposta do cancelamento (o plugin devolve a resposta da prefeitura como texto)</summary>
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class CancelarNfseResposta { }
}

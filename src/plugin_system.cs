/*
 * Adapts the NFS-e operations of the IPluginSolucao interface to one municipal SOAP service. Each
 * operation converts the caller's nfsetipos request into nfse_system types, serializes it with
 * XmlSerializer, signs the needed elements where the operation calls for it, validates the result
 * against nfse_system.xsd and posts it with the fixed CABECALHO through the proxy_system client. A
 * lot send goes to GerarNfse, or to SubstituirNfse when the first RPS names a replaced RPS, and
 * the reply is turned into a hand-built EnviarLoteRpsResposta. The send also stores its outcome in
 * files under a relative lotes directory: one keyed by CPF/CNPJ plus protocol holding a lot-query
 * answer, and one keyed by CPF/CNPJ, RPS number and series holding seven plain lines. Lot queries,
 * RPS queries and the note lookup for substitution read those files back instead of calling the
 * service, so they only work after a send ran in the same working directory.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using nfsecomum;
using nfsetipos;

namespace plugins
{
/// <summary>
/// Implementação do plugin para a NFSe SYSTEM
/// </summary>
	public class plugin_system: IPluginSolucao
	{
    /// <summary>
    /// Short version identifier handed to the caller by Versao; the longer VERSAO text below is
    /// only written to the log at the start of each NFS-e operation, so changing one does not
    /// change the other.
    /// </summary>
    private const string VERSAONOVA = "8";
		private const string VERSAO = "v8 10/06/2024";
		/// <summary>
		/// Target namespace passed to ValidadorXml together with the schema file name; the same
		/// namespace is also written literally into the root-tag rewrite strings and into the
		/// hand-built response XML, so all of them have to agree.
		/// </summary>
		private const string NAMESPACE="http://www.abrasf.org.br/nfse.xsd";
		/// <summary>
		/// SOAP header sent as the first argument of every service call in this class (GerarNfse,
		/// SubstituirNfse, ConsultarNfseFaixa and CancelarNfse); the request body travels
		/// separately as a string, so the data version declared here applies to all four
		/// operations.
		/// </summary>
		private const string CABECALHO="<?xml version='1.0' encoding='UTF-8'?>"+
			   		 							"<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" "+
			   		 							"versao=\"0.01\"><versaoDados>2.01</versaoDados></cabecalho>";

		/// <summary>
		/// Returns VERSAONOVA through the ref parameter; the incoming value is ignored.
		/// </summary>
		public void Versao(ref string versao){
			versao=VERSAONOVA;
		}

		/// <summary>
		/// Recupera as urls de acesso a NFSe
		/// </summary>
		/// <param name="producao">Url de acesso a producao</param>
		/// <param name="homologacao">Url de acesso a homologacao/teste</param>
		public void RetornaURLs(ref string producao, ref string homologacao){
			// Both addresses are handed back to the caller, which picks one and passes it as the
			// url argument of the operations; the two differ only in the service path, and each
			// operation assigns the chosen url to the proxy at run time.
			producao = "https://www.nfse.MUNICIPIO.UF.gov.br:8182/NfseService/NfseService?wsdl";
			homologacao = "https://www.nfse.MUNICIPIO.UF.gov.br:8182/NfseService_Homolog/NfseService_Homolog?wsdl";
		}

		private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors){
			Log.WriteLine("Validando certificado: " + certificate.GetName());
			return sslPolicyErrors == SslPolicyErrors.None;
		}


		#region Operações com NOTAS FISCAIS

		/// <summary>
		/// Método que realiza envio de NFSe no padrao Beltaro
		/// </summary>
		/// <param name="envio">Parametros para envio de lote de RPS's</param>
		/// <param name="url">ProxyUrl</param>
		/// <param name="certificado">Certificado transmissão</param>
		/// <param name="resposta">Resposta da prefeitura no formato Beltaro</param>
		public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url,X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroEnviarLoteRps " + VERSAO);

      MemoryStream msDados = new MemoryStream(512000);
			XmlSerializer XMLSerializer = null;
			Byte[] myBytes = null;
			string strDados = "";
			string strResposta = "";
			XmlDocument document = new XmlDocument();
            // Only the first RPS of the lot is examined here and by both converters; its
            // RpsSubstituido field alone decides whether the lot is sent as a substitution or as a
            // plain generation. An empty ListaRps throws here, before anything is sent.
            tcInfRps rpsOrig = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
			// Certificate details are logged only when one was given; a null certificate is
			// accepted and simply skips the signing steps further down.
			if (certificado!= null){	
				Log.WriteLine("certificado versao: "+certificado.Version);
				Log.WriteLine("certificado expira: "+certificado.GetExpirationDateString()); 
			}
			
			// A replaced RPS routes the request to SubstituirNfse, whose body carries both a
			// cancellation order for the earlier note and the new RPS; otherwise the else branch
			// below sends a GerarNfse request.
			if(rpsOrig.RpsSubstituido != null){
				Log.WriteLine("OPERACAO SubstituirNfse()");
				// The converter also looks up, in the local lotes files, the note number issued
				// for the replaced RPS; if that file is missing the cancellation order goes out
				// with an empty note number.
				nfse_system.SubstituirNfseEnvio envSubstituicao = ConverteSubstituirNfse(envio.EnviarLoteRpsEnvio, envio);
				msDados = new MemoryStream(512000);
				// Serializes into an in-memory stream and copies the whole stream into a byte
				// array so it can be decoded as UTF-8 text; the 512000 passed to the stream is
				// only an initial capacity, and larger documents make it grow.
				XMLSerializer = new XmlSerializer(typeof(nfse_system.SubstituirNfseEnvio));
				XMLSerializer.Serialize(msDados, envSubstituicao);
				msDados.Seek(0, SeekOrigin.Begin);
				myBytes = new Byte[msDados.Length];
				msDados.Read(myBytes, 0, (int)msDados.Length);
				strDados = Encoding.UTF8.GetString(myBytes);			
				
				// Exact text replacement on the root tag: it changes the document only when the
				// serializer wrote the declarations in precisely this order and spelling, and then
				// it just swaps the xsi and xsd declarations while keeping all three namespaces.
				// Any other output passes through unchanged.
				strDados = strDados.Replace("<SubstituirNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">",
										"<SubstituirNfseEnvio xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
				Log.WriteLine("ENVIO convertido\r\n" + strDados);			
				// Parsing into an XmlDocument is needed because the signer works on the DOM
				// through a ref parameter and the validator takes the document, not the string.
				document.LoadXml(strDados);
				if (certificado!= null){	
					// Two elements are signed, located by tag name and Id attribute: the
					// cancellation part of the request and the new declaration. Without a
					// certificate the document is sent unsigned.
					AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref document);
					AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref document);
				}
				// From here on strDados is the serialized DOM after signing, and that text, not
				// the serializer output, is what gets logged, validated and sent.
				strDados = document.OuterXml;
				
						Log.WriteLine("ENVIO assinado\r\n" + strDados);		
				// Validation runs on the same document whose OuterXml is sent, after signing,
				// against nfse_system.xsd in the NAMESPACE target namespace.
				ValidadorXml.ValidaXML(NAMESPACE, "nfse_system.xsd", document);
				
				// A new proxy is created per call and its Url is overwritten with the caller's
				// address, so this single proxy class serves both the production and the test
				// address.
				proxy_system.NfseService_Homolog servico = new proxy_system.NfseService_Homolog();
				servico.Url = url;
				// These ServicePointManager settings are static and process-wide: they turn off
				// the Expect: 100-continue handshake and restrict new connections to TLS 1.2 for
				// every later HTTP call in the process, not only for this one.
				ServicePointManager.Expect100Continue = false;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				// The prefix test is case-sensitive, so only an address written with lowercase
				// https gets the client certificate attached; plain http addresses are called
				// without one.
				if(url.StartsWith("https")){
					servico.ClientCertificates.Add(certificado);
				}
				// Blocks until the service answers; the reply XML string is logged in full before
				// any parsing, so it is on record even when parsing fails.
				strResposta = servico.SubstituirNfse(CABECALHO, strDados);				
				Log.WriteLine("RESPOSTA\r\n" + strResposta);
									
						// tratamento RESPOSTA
				XmlDocument responseDoc = new XmlDocument();
				// Parsing happens before the try block, so a reply that is not well-formed XML
				// throws straight to the caller without the substitution error log entry.
				responseDoc.LoadXml(strResposta);
				XmlNodeList codigo = null;
				XmlNodeList dthData = null;
				XmlNodeList numeroNfse = null;
				try{
					// A substitution is taken as successful only when the reply contains a
					// NfseSubstituidora element; anything else is handled as an error reply.
					numeroNfse = responseDoc.GetElementsByTagName("NfseSubstituidora");
					if(numeroNfse != null && numeroNfse.Count > 0){
						// Reloads responseDoc with the inner content of the first
						// NfseSubstituidora, so the following lookups search only inside the new
						// note and cannot pick up a Numero or DataEmissao from other parts of the
						// reply.
						responseDoc.LoadXml(numeroNfse.Item(0).InnerXml);//Nfse   
						// CodigoVerificacao and DataEmissao are matched by qualified name, while
						// Numero is matched by local name in any namespace; in each case the first
						// match in document order is the one used below, and a missing element
						// leads to an exception inside the try.
						codigo = responseDoc.GetElementsByTagName("CodigoVerificacao");
						dthData = responseDoc.GetElementsByTagName("DataEmissao");
						XmlNodeList tNumero = responseDoc.GetElementsByTagName("Numero","*");
						// The lotes directory is relative to the process working directory; it is
						// created on first use so that both files below can be written.
						if (!Directory.Exists("lotes")){				
							Directory.CreateDirectory("lotes");
						}
					  // First file key: CPF/CNPJ of the lot, a dot and the verification code. The
					  // same code is returned below as the protocol, so a later lot query with
					  // that protocol opens exactly this file; for CPF/CNPJ 12 and code AB3 the
					  // file is lotes\12.AB3.
					  string nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + codigo[0].InnerText;
						string dthArquivo = dthData[0].InnerText;
						// Builds, as text, a lot-query answer in the form the caller expects:
						// Situacao 4 with one note holding the returned number, code and emission
						// date plus the RPS identification from the request. The note emission
						// date is reused as Competencia, and the RPS Status is written as 1.
						string strRetorno = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" +
					      										tNumero[0].InnerText + "</Numero><CodigoVerificacao>" + codigo[0].InnerText + "</CodigoVerificacao><DataEmissao>" + dthData[0].InnerText + "</DataEmissao>" +
											   								"<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero +					  										"</Numero><Serie>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie +
                                        									"</Serie><Tipo>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo +
                                        									"</Tipo></IdentificacaoRps><DataEmissao>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
  										 								"</DataEmissao><Status>1</Status></Rps><Competencia>"+ dthData[0].InnerText + "</Competencia>"+
																		"</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
						// Stored for the later lot query, which returns the file content as its
						// own reply.
						GravaRetornoConsultarLote(strRetorno, nomeArquivo);

						// Second file key: CPF/CNPJ, the RPS number parsed as Int64 and the RPS
						// series. The parse drops leading zeros, so number 000123 with series A
						// and CPF/CNPJ 12 gives 12.123.A; a non-numeric RPS number throws here,
						// after the first file was already written.
						nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero) + "." +
										envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
						// Seven lines in a fixed order: RPS number without leading zeros, series,
						// type, RPS emission date, note emission date, note number and
						// verification code. The RPS query and the note lookup for substitution
						// read them back by position, so the order must stay as it is. An existing
						// file with the same key is overwritten.
						StreamWriter ofile = new StreamWriter("lotes\\" + nomeArquivo); // abre arquivo para escrita
						ofile.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));
						ofile.WriteLine(dthArquivo);
						ofile.WriteLine(tNumero[0].InnerText);
						ofile.WriteLine(codigo[0].InnerText);
						ofile.Close();				
						
						// Hand-built send reply: the verification code doubles as Protocolo and
						// the note emission date as DataRecebimento, which is what ties the
						// caller's later lot query to the first file written above.
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
												"<NumeroLote>"+ envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote +
												"</NumeroLote><DataRecebimento>"+ dthData[0].InnerText +
												"</DataRecebimento><Protocolo>"+ codigo[0].InnerText +
												"</Protocolo></EnviarLoteRpsResposta>"; 
					}else{
						// ERRO Montar retorno com a lista de mensagens da prefeitura
            string opSituacao = "3";
						// opSituacao starts at 3 and the parser sets it to 2 when any returned
						// message has code E221; the same call collects every message as escaped
						// XML text for the stored answer.
						string resp = retornaMensagemRetorno(strResposta, ref opSituacao);
						// The lookup covers the full reply, since responseDoc is only reloaded on
						// success. When the reply has no MensagemRetorno at all, neither resposta
						// nor any file is touched and the method returns normally.
						XmlNodeList listaRetorno = responseDoc.GetElementsByTagName("MensagemRetorno","*");
						if(listaRetorno != null && listaRetorno.Count > 0){
							// Error-path protocol: RPS series, a dot and RPS number taken from the
							// first complement entry, so series A and number 15 give A.15. The
							// series comes first, the reverse of the order used in the RPS file
							// key.
							string nomeArquivo = envio.ComplementoRps[0].IdentificacaoRps.Serie + "." + 
												envio.ComplementoRps[0].IdentificacaoRps.Numero;							
							// DataRecebimento is the RPS emission date, because a failed reply
							// carries no date to use.
							resposta = "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
												"<NumeroLote>"+ envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote +
												"</NumeroLote><DataRecebimento>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
												"</DataRecebimento><Protocolo>"+ nomeArquivo +
												"</Protocolo></EnviarLoteRpsResposta>";
							// Stored lot-query answer with the situation code and the collected
							// messages, so the caller's later query with the protocol above
							// receives the service's error list.
							string strRetorno = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
														"<Situacao>" + opSituacao + "</Situacao><ListaMensagemRetorno>" + resp + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";

							// The key is CPF/CNPJ plus the error protocol, for example 12.A.15,
							// which is the same form the lot query builds from CPF/CNPJ and
							// protocol.
							nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + nomeArquivo;
							GravaRetornoConsultarLote(strRetorno, nomeArquivo);
						}
					}
				}catch(Exception ex){
					// Any failure while handling the reply, including file access, is logged with
					// its stack trace and rethrown unchanged to the caller.
					Log.WriteLine("ERRO Substituição: "+ ex.ToString());
					throw;
				}
			}else{
				// Plain generation: the converted request carries a single declaration and is sent
				// to GerarNfse.
				nfse_system.GerarNfseEnvio envGerarNfseEnvio = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);
			
				msDados = new MemoryStream(512000);
				XMLSerializer = new XmlSerializer(typeof(nfse_system.GerarNfseEnvio));
				XMLSerializer.Serialize(msDados, envGerarNfseEnvio);
				msDados.Seek(0, SeekOrigin.Begin);
				myBytes = new Byte[msDados.Length];
				msDados.Read(myBytes, 0, (int)msDados.Length);
				strDados = Encoding.UTF8.GetString(myBytes);
				
				// Trecho que remove os namespaces xsi e xsd da tag raiz 
				strDados = strDados.Replace("<GerarNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">",
										 "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");

				// Logged before signing, so the unsigned form can be compared with the signed form
				// logged below.
				Log.WriteLine("ENVIO convertido\r\n" + strDados);			
			
				// A fresh document replaces the one created at the top of the method, which this
				// branch does not use.
				document = new XmlDocument();
				document.LoadXml(strDados);
				
				// Only the declaration element is signed for a generation request; with a null
				// certificate the unsigned text is sent.
				if (certificado!= null){				
					Log.WriteLine("certificado versao:"+certificado.Version);
					Log.WriteLine("certificado expira:"+certificado.GetExpirationDateString()); 
					AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref document);
				}
				// strDados now holds the serialized DOM, which is what is logged, validated and
				// sent.
				strDados = document.OuterXml;
				
						Log.WriteLine("ENVIO assinado\r\n" + strDados);		
				// Schema validation runs after signing, on the exact document that is sent.
				ValidadorXml.ValidaXML(NAMESPACE, "nfse_system.xsd", document);
				
				// Same client setup as the substitution branch: a per-call proxy pointed at the
				// caller's url, process-wide connection settings and a client certificate only for
				// lowercase https addresses.
				proxy_system.NfseService_Homolog servico = new proxy_system.NfseService_Homolog();
				servico.Url = url;
				ServicePointManager.Expect100Continue = false;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				if(url.StartsWith("https")){
					servico.ClientCertificates.Add(certificado);
				}
				// Synchronous GerarNfse call; the reply is logged in full before it is parsed.
				strResposta = servico.GerarNfse(CABECALHO, strDados);				
				Log.WriteLine("RESPOSTA\r\n" + strResposta);
				
						// tratamento RESPOSTA
				XmlDocument responseDoc = new XmlDocument();
				// Parsed outside the try, so a reply that is not XML throws without the
				// reply-handling error log entry.
				responseDoc.LoadXml(strResposta);
				XmlNodeList codigo = null;
				XmlNodeList dthData = null;
				try{
					// Success is recognized by a CodigoVerificacao element anywhere in the reply;
					// a reply without it falls into the error branch even if it holds other note
					// data.
					codigo = responseDoc.GetElementsByTagName("CodigoVerificacao");
					dthData = responseDoc.GetElementsByTagName("DataEmissao");
					if(codigo != null && codigo.Count > 0){
						// Local-name lookup in any namespace; the first Numero in document order
						// is taken as the note number, so the code depends on that element coming
						// before any other Numero in the reply.
						XmlNodeList tNumero = responseDoc.GetElementsByTagName("Numero","*");
						// Created on demand under the working directory before the two files are
						// written.
						if (!Directory.Exists("lotes")) Directory.CreateDirectory("lotes");

					  // Same pair of files as the substitution branch: lotes\<CPF/CNPJ>.<code>
					  // with the lot-query answer and lotes\<CPF/CNPJ>.<RPS number>.<series> with
					  // the seven positional lines.
					  string nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + codigo[0].InnerText;
						string dthArquivo = dthData[0].InnerText;
						// Lot-query answer with Situacao 4; Competencia repeats the note emission
						// date and the RPS Status is written as 1.
						string strRetorno = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" +
													tNumero[0].InnerText + "</Numero><CodigoVerificacao>" + codigo[0].InnerText + "</CodigoVerificacao><DataEmissao>" + dthData[0].InnerText + "</DataEmissao>" +
											   		"<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero +					  										"</Numero><Serie>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie +
                                        									"</Serie><Tipo>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo +
                                        									"</Tipo></IdentificacaoRps><DataEmissao>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
  										 								"</DataEmissao><Status>1</Status></Rps><Competencia>"+ dthData[0].InnerText +"</Competencia>"+
																		"</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
						// Written before the RPS file, so a failure while parsing the RPS number
						// below leaves only this file behind.
						GravaRetornoConsultarLote(strRetorno, nomeArquivo);

						// Int64.Parse strips leading zeros from the RPS number, and the readers
						// apply the same parse, so both sides build the same key.
						nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero) + "." +
										envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
						// Positional line file; ConsultarNfseRps and BuscaNFporRPS read it back
						// line by line in exactly this order.
						StreamWriter ofile = new StreamWriter("lotes\\" + nomeArquivo); // abre arquivo para escrita
						ofile.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
						ofile.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));
						ofile.WriteLine(dthArquivo);
						ofile.WriteLine(tNumero[0].InnerText);
						ofile.WriteLine(codigo[0].InnerText);
						ofile.Close();				
						
						// Send reply: Protocolo is the verification code, the same suffix used in
						// the lot-answer file name above.
						resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
												"<NumeroLote>"+ envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote +
												"</NumeroLote><DataRecebimento>"+ dthData[0].InnerText +
												"</DataRecebimento><Protocolo>"+ codigo[0].InnerText +
												"</Protocolo></EnviarLoteRpsResposta>"; 
					}else{
						// ERRO Montar retorno com a lista de mensagens da prefeitura
            string opSituacao = "3";
						// Collects all returned messages and lowers the situation from 3 to 2 when
						// code E221 is present.
						string resp = retornaMensagemRetorno(strResposta, ref opSituacao);
						XmlNodeList listaRetorno = responseDoc.GetElementsByTagName("MensagemRetorno","*");
						// Without any MensagemRetorno element the reply is dropped: resposta keeps
						// the caller's value and nothing is stored.
						if(listaRetorno != null && listaRetorno.Count > 0){
							// Error protocol built from series and number of the first complement
							// RPS entry, for example A.15.
							string nomeArquivo = envio.ComplementoRps[0].IdentificacaoRps.Serie + "." + 
												envio.ComplementoRps[0].IdentificacaoRps.Numero;							
							// DataRecebimento falls back to the RPS emission date, formatted as
							// yyyy-MM-ddTHH:mm:ss.
							resposta = "<EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
												"<NumeroLote>"+ envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote +
												"</NumeroLote><DataRecebimento>"+ envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") +
												"</DataRecebimento><Protocolo>"+ nomeArquivo +
												"</Protocolo></EnviarLoteRpsResposta>";
							string strRetorno = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"+
														"<Situacao>" + opSituacao + "</Situacao><ListaMensagemRetorno>" + resp + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";

							// File key CPF/CNPJ.series.number, which the lot query rebuilds from
							// CPF/CNPJ and the protocol returned above.
							nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + nomeArquivo;
							GravaRetornoConsultarLote(strRetorno, nomeArquivo);
						}
					}
				}catch(Exception ex){
					// Logs the full exception and rethrows it, so the caller sees the original
					// error.
					Log.WriteLine("ERRO trata resposta: "+ ex.ToString());
					throw;
				}
			}
		}
		
		public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url,X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroEnviarLoteRpsSincrono " + VERSAO);
			resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
		}
		
		/// <summary>
		/// Método responsável por realizar consulta do lote enviado
		/// </summary>
		/// <param name="envio">Arquivo Xml referente ao XML enviado</param>
		/// <param name="url">Url de envio</param>
		/// <param name="certificado">Certificado de envio.. .pfx, p12</param>
		/// <param name="resposta">Resposta da consulta realizada</param>
		public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url,X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroConsultarLoteRps " + VERSAO);
			// Answered only from the local lotes file: the key is the provider CPF/CNPJ plus the
			// protocol, and url and certificate are not used. A missing or unreadable file yields
			// a hand-built error answer instead of an exception.
			resposta = LeArquivoConsultarloteRpsResposta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item,envio.ConsultarLoteRpsEnvio.Protocolo);
		}
		public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url,X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroConsultarNfseRps " + VERSAO);
			// Rebuilds the RPS file key written on send: CPF/CNPJ, RPS number parsed as Int64,
			// series. Number 0042, series B and CPF/CNPJ 12 give lotes\12.42.B; a non-numeric
			// number throws a FormatException.
			string nomeArquivo = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + Int64.Parse(envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero) + "." +
						    envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;

			// A missing file throws FileNotFoundException to the caller; unlike the lot query
			// there is no fallback answer.
			StreamReader ifile = new StreamReader("lotes\\" + nomeArquivo); // abre arquivo para leitura
			// Lines are read in the order the send wrote them; a shorter file leaves the trailing
			// variables null, which then appear as empty element text in the reply.
			string numeroRps = ifile.ReadLine();
			string serieRps = ifile.ReadLine();
			string tipoRps = ifile.ReadLine();
			string dataRps = ifile.ReadLine();
			string dataNota = ifile.ReadLine();
			string numeroNota = ifile.ReadLine();
			string codigoVerifica = ifile.ReadLine();			
			ifile.Close();	
			// Builds the reply from the stored lines without contacting the service; the RPS
			// Status is written as 0 here, unlike the 1 in the stored lot answer.
			resposta =  "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>"+ numeroNota +
						"</Numero><CodigoVerificacao>"+ codigoVerifica +"</CodigoVerificacao><DataEmissao>"+ dataNota + 
					    "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps +
                        "</Numero><Serie>" + serieRps + "</Serie><Tipo>" + tipoRps +
                        "</Tipo></IdentificacaoRps><DataEmissao>" + dataRps +
  						"</DataEmissao> <Status>0</Status></Rps></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico"+
                        "></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";			
		}

		/// <summary>
		/// Método responsável por realizar consulta de Nfse
		/// </summary>
		/// <param name="envio">Arquivo Xml referente ao XML enviado</param>
		/// <param name="url">Url de envio</param>
		/// <param name="certificado">Certificado de envio.. .pfx, p12</param>
		/// <param name="resposta">Resposta da consulta realizada</param>
		public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url,X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroConsultarNfse " + VERSAO);
			
			// Range query: the converter strips a leading four-character prefix from long start
			// and end note numbers before serialization.
			nfse_system.ConsultarNfseFaixaEnvio consultarNfseEnvio = ConverteConsultarNfseEnvio(envio);

			// Serialized and decoded as UTF-8 the same way as the send path, but without any
			// root-tag rewrite.
			Stream str = new MemoryStream(512000);
			XmlSerializer XMLSerializer = new XmlSerializer(typeof(nfse_system.ConsultarNfseFaixaEnvio));
			XMLSerializer.Serialize(str, consultarNfseEnvio);
			str.Seek(0, SeekOrigin.Begin);
			Byte[] myBytes = new Byte[str.Length];
			str.Read(myBytes, 0, (int)str.Length);
			string strDados = Encoding.UTF8.GetString(myBytes);			
			Log.WriteLine("ENVIO convertido\r\n" + strDados);
			XmlDocument document = new XmlDocument();
			document.LoadXml(strDados);
			// The query is validated but not signed, so no certificate is needed for the body.
			ValidadorXml.ValidaXML(NAMESPACE, "nfse_system.xsd", document);
			proxy_system.NfseService_Homolog servico = new proxy_system.NfseService_Homolog();
			servico.Url = url;
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			// The certificate is still attached for lowercase https addresses, at the transport
			// level only.
			if(url.StartsWith("https")){
				servico.ClientCertificates.Add(certificado);
			}
			// The service reply is returned to the caller unchanged, without conversion into the
			// nfsetipos types.
			string strResposta = servico.ConsultarNfseFaixa(CABECALHO, strDados);
			Log.WriteLine("RESPOSTA\r\n" + strResposta);
			resposta = strResposta;
		}
		
		/// <summary>
		/// Método responsável por realizar cancelamento de Nfse. O pedido de cancelamento
		/// é assinado com o certificado, quando informado.
		/// </summary>
		/// <param name="envio">Arquivo Xml referente ao XML enviado</param>
		/// <param name="url">Url de envio</param>
		/// <param name="certificado">Certificado de envio.. .pfx, p12</param>
		/// <param name="resposta">Resposta</param>
		public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url,X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_system BeltaroCancelarNfse " + VERSAO);
			
			// The converter normalizes the note number and sets CodigoCancelamentoSpecified so
			// that the code is serialized.
			nfse_system.CancelarNfseEnvio envioCancelamento = ConverteCancelarNfseEnvio(envio);

			Stream str = new MemoryStream(512000);
			XmlSerializer XMLSerializer = new XmlSerializer(typeof(nfse_system.CancelarNfseEnvio));
			XMLSerializer.Serialize(str, envioCancelamento);
			str.Seek(0, SeekOrigin.Begin);
			Byte[] myBytes = new Byte[str.Length];
			str.Read(myBytes, 0, (int)str.Length);
			string strDados = Encoding.UTF8.GetString(myBytes);			
			Log.WriteLine("ENVIO convertido\r\n" + strDados);
			XmlDocument document = new XmlDocument();
			document.LoadXml(strDados);

			// Only InfPedidoCancelamento is signed; strDados is refreshed from the DOM only when
			// signing happened, otherwise the serializer text is sent.
			if (certificado!= null){	
				AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref document);
				strDados = document.OuterXml;
			}

			Log.WriteLine("ENVIO assinado\r\n" + strDados);		

			// Validation runs on the DOM after any signing.
			ValidadorXml.ValidaXML(NAMESPACE, "nfse_system.xsd", document);

			proxy_system.NfseService_Homolog servico = new proxy_system.NfseService_Homolog();
			servico.Url = url;
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			if(url.StartsWith("https")){
				servico.ClientCertificates.Add(certificado);
			}
			// The raw service reply is returned unchanged.
			string strResposta = servico.CancelarNfse(CABECALHO, strDados);
			Log.WriteLine("RESPOSTA\r\n" + strResposta);
			resposta = strResposta;
		}		
		#endregion
		
		
		#region Métodos utilitarios
		/// <summary>
		/// Método que converte o lote de RPS do Beltaro para GerarNfseEnvio
		/// </summary>
		/// <param name="orig">EnviarLoteRpsEnvio</param>
		/// <param name="envioBeltaro">BeltaroEnviarLoteRpsEnvio</param>
		/// <returns></returns>
		public nfse_system.GerarNfseEnvio ConverteEnviarLoteRpsEnvio(EnviarLoteRpsEnvio orig, BeltaroEnviarLoteRpsEnvio envioBeltaro){
      // Per-provider switch read from the configurator under the key enviarPCC; the value sim in
      // any letter case selects the single-service mode below, anything else the per-item mode.
      bool trocaServico = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item,"enviarPCC").Equals("sim",StringComparison.OrdinalIgnoreCase);

			nfse_system.GerarNfseEnvio dest = new nfse_system.GerarNfseEnvio();
			// The loop bound is the literal 1, so it runs exactly once and only the first RPS of
			// the lot is converted; dest.Rps holds a single declaration.
			for (int rps = 0; rps < 1; rps++){
				dest.Rps = new nfse_system.tcDeclaracaoPrestacaoServico();
				dest.Rps.InfDeclaracaoPrestacaoServico = new nfse_system.tcInfDeclaracaoPrestacaoServico();
				dest.Rps.InfDeclaracaoPrestacaoServico.Rps = new nfse_system.tcInfRps();
				nfse_system.tcInfDeclaracaoPrestacaoServico destInfDeclaracaoPrestacaoServico = dest.Rps.InfDeclaracaoPrestacaoServico;
				nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDeclaracaoPrestacaoServico = orig.LoteRps.ListaRps[rps].InfDeclaracaoPrestacaoServico;
				nfse_system.tcInfRps destRps = dest.Rps.InfDeclaracaoPrestacaoServico.Rps;

				// RPS identification, emission date and status come unchanged from the lot's first
				// declaration.
				destRps.Id = origInfDeclaracaoPrestacaoServico.Rps.Id;
				destRps.IdentificacaoRps = new nfse_system.tcIdentificacaoRps();
				destRps.IdentificacaoRps.Numero = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
				destRps.IdentificacaoRps.Serie = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
				destRps.IdentificacaoRps.Tipo = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
				destRps.DataEmissao = origInfDeclaracaoPrestacaoServico.Rps.DataEmissao;
				destRps.Status = origInfDeclaracaoPrestacaoServico.Rps.Status;

				// The replaced-RPS reference is copied only when the source RPS names one;
				// otherwise that element stays null.
				if(origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido != null){
					dest.Rps.InfDeclaracaoPrestacaoServico.Rps.RpsSubstituido = new nfse_system.tcIdentificacaoRps();
					destRps.RpsSubstituido.Numero = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Numero;
					destRps.RpsSubstituido.Serie = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Serie;
					destRps.RpsSubstituido.Tipo = origInfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Tipo;
				}
				// Competencia is taken from the emission date of the first RPS, not from a
				// separate field.
				destInfDeclaracaoPrestacaoServico.Competencia = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao;
				// The declaration Id is taken from the lot Id rather than from the RPS Id.
				destInfDeclaracaoPrestacaoServico.Id = envioBeltaro.EnviarLoteRpsEnvio.LoteRps.Id;
				// The service array is sized by the number of complement service entries; in
				// single-service mode only slot 0 is filled and the others stay null.
				destInfDeclaracaoPrestacaoServico.Servico = new nfse_system.tcDadosServico[envioBeltaro.ComplementoServicos.Length];

				// Single-service mode: the item data comes from complement entry 0, while most
				// amounts come from the lot's own service totals.
				if(trocaServico){
					int q = 0;
					destInfDeclaracaoPrestacaoServico.Servico[q] = new nfse_system.tcDadosServico();
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores = new nfse_system.tcValoresDeclaracaoServico();
					// The first assignment is overwritten two lines below, so CodigoCnaeSpecified
					// ends as false and XmlSerializer leaves CodigoCnae out of the request.
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnaeSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnae = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnae;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = false;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoMunicipio = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio;
					// A null country code is replaced by the fixed value 1058; any non-null value,
					// even an empty one, is kept.
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoPais = envioBeltaro.ComplementoServicos[q].Servico.CodigoPais != null ? envioBeltaro.ComplementoServicos[q].Servico.CodigoPais : "1058";
					destInfDeclaracaoPrestacaoServico.Servico[q].Discriminacao = envioBeltaro.ComplementoServicos[q].Servico.Discriminacao;
					destInfDeclaracaoPrestacaoServico.Servico[q].ExigibilidadeISS = envioBeltaro.ComplementoServicos[q].Servico.ExigibilidadeISS;
					destInfDeclaracaoPrestacaoServico.Servico[q].IssRetido = envioBeltaro.ComplementoServicos[q].Servico.IssRetido;
					destInfDeclaracaoPrestacaoServico.Servico[q].ItemListaServico = envioBeltaro.ComplementoServicos[q].Servico.ItemListaServico;
					// MunicipioIncidencia is always emitted and equals the service municipality
					// code.
					destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidenciaSpecified = true;
					destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidencia = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio; 
					destInfDeclaracaoPrestacaoServico.Servico[q].NumeroProcesso = envioBeltaro.ComplementoServicos[q].Servico.NumeroProcesso;
					destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencaoSpecified = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencaoSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencao = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencao;

					nfse_system.tcValoresDeclaracaoServico valores = destInfDeclaracaoPrestacaoServico.Servico[q].Valores;
					// Rate, INSS, IR, other retentions, conditioned discount, ISS, service value,
					// PIS, COFINS and CSLL are read from the lot's single service; deductions and
					// the unconditioned discount come from complement entry 0.
					nfsetipos.tcValoresDeclaracaoServico origValores = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores;
					valores.AliquotaSpecified = origValores.AliquotaSpecified;
					// Formatting with N2 and parsing back rounds to two decimals in the current
					// culture, so 5.456 becomes 5.46; the group separators N2 writes are read back
					// by the same culture.
					valores.Aliquota = Convert.ToDecimal(origValores.Aliquota.ToString("N2"));
					valores.ValorDeducoesSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoesSpecified;
					valores.ValorDeducoes = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoes.ToString("N2"));
					valores.ValorInssSpecified = origValores.ValorInssSpecified;
					valores.ValorInss = Convert.ToDecimal(origValores.ValorInss.ToString("N2"));
					valores.ValorIrSpecified = origValores.ValorIrSpecified;
					valores.ValorIr = Convert.ToDecimal(origValores.ValorIr.ToString("N2"));
					valores.OutrasRetencoesSpecified = origValores.OutrasRetencoesSpecified;
					valores.OutrasRetencoes = Convert.ToDecimal(origValores.OutrasRetencoes.ToString("N2"));
					valores.DescontoCondicionadoSpecified = origValores.DescontoCondicionadoSpecified;
					valores.DescontoCondicionado = Convert.ToDecimal(origValores.DescontoCondicionado.ToString("N2"));
					valores.DescontoIncondicionadoSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionadoSpecified;
					valores.DescontoIncondicionado = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionado.ToString("N2"));
					valores.ValorIssSpecified = origValores.ValorIssSpecified;
					valores.ValorIss = Convert.ToDecimal(origValores.ValorIss.ToString("N2"));
					// The service value is passed through as is, only rounded, without adding the
					// unconditioned discount as the per-item mode does.
					decimal valorCynonia = origValores.ValorServicos;
					valores.ValorServicos = Convert.ToDecimal(valorCynonia.ToString("N2"));
					valores.ValorPisSpecified = origValores.ValorPisSpecified;
					// PIS, COFINS and CSLL keep their input values in this mode.
					valores.ValorPis = trocaServico ? Convert.ToDecimal(origValores.ValorPis.ToString("N2")) : 0.00M;
					valores.ValorCofinsSpecified = origValores.ValorCofinsSpecified;
					valores.ValorCofins = trocaServico ? Convert.ToDecimal(origValores.ValorCofins.ToString("N2")) : 0.00M;
					valores.ValorCsllSpecified = origValores.ValorCsllSpecified;
					valores.ValorCsll = trocaServico ? Convert.ToDecimal(origValores.ValorCsll.ToString("N2")) : 0.00M;
				}
				else{
					// enviar PIS e COFINS = 0.00
					for (int q = 0; q < envioBeltaro.ComplementoServicos.Length; q++)
					{
						// Preenche lista Servicos
					    destInfDeclaracaoPrestacaoServico.Servico[q] = new nfse_system.tcDadosServico();
     					destInfDeclaracaoPrestacaoServico.Servico[q].Valores = new nfse_system.tcValoresDeclaracaoServico();
						
						  destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnaeSpecified;
					      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnae = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnae;
						  // As in the other mode, CodigoCnaeSpecified is reset to false, so
						  // CodigoCnae is not serialized.
						  destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = false;
					      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoMunicipio = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio;
					      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoPais = envioBeltaro.ComplementoServicos[q].Servico.CodigoPais != null ? envioBeltaro.ComplementoServicos[q].Servico.CodigoPais : "1058";
					      destInfDeclaracaoPrestacaoServico.Servico[q].Discriminacao = envioBeltaro.ComplementoServicos[q].Servico.Discriminacao;
					      destInfDeclaracaoPrestacaoServico.Servico[q].ExigibilidadeISS = envioBeltaro.ComplementoServicos[q].Servico.ExigibilidadeISS;
					      destInfDeclaracaoPrestacaoServico.Servico[q].IssRetido = envioBeltaro.ComplementoServicos[q].Servico.IssRetido;
					      destInfDeclaracaoPrestacaoServico.Servico[q].ItemListaServico = envioBeltaro.ComplementoServicos[q].Servico.ItemListaServico;
					      destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidenciaSpecified = true;
					      destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidencia = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio; 
					      destInfDeclaracaoPrestacaoServico.Servico[q].NumeroProcesso = envioBeltaro.ComplementoServicos[q].Servico.NumeroProcesso;
					      destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencaoSpecified = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencaoSpecified;
					      destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencao = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencao;
				
						  nfse_system.tcValoresDeclaracaoServico valores = destInfDeclaracaoPrestacaoServico.Servico[q].Valores;
					  	// Per-item mode: every amount, including the rate, comes from the matching
					  	// complement entry.
					  	valores.AliquotaSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.AliquotaSpecified;
					  	valores.Aliquota = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.Aliquota.ToString("N2"));
					      valores.ValorDeducoesSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoesSpecified;
					      valores.ValorDeducoes =  Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoes.ToString("N2"));
					      // PIS E CONFINS RETIDO == 0.00
					      valores.ValorPisSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorPisSpecified;
					      // PIS and COFINS are always sent as 0.00 here; only their Specified
					      // flags follow the input, so they appear as zero when flagged and are
					      // omitted otherwise.
					      valores.ValorPis = 0.00M;	
					      valores.ValorCofinsSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCofinsSpecified;
					      valores.ValorCofins = 0.00M;
					      valores.ValorInssSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorInssSpecified;
					      valores.ValorInss =  Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorInss.ToString("N2"));
					      valores.ValorIrSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIrSpecified;
					      valores.ValorIr = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIr.ToString("N2"));
					      valores.ValorCsllSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCsllSpecified;
					      // CSLL, unlike PIS and COFINS, keeps its input value in this mode.
					      valores.ValorCsll = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCsll.ToString("N2")); 
					      valores.OutrasRetencoesSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.OutrasRetencoesSpecified;
					      valores.OutrasRetencoes = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.OutrasRetencoes.ToString("N2"));
					      valores.DescontoCondicionadoSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoCondicionadoSpecified;
					      valores.DescontoCondicionado = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoCondicionado.ToString("N2"));
					      valores.DescontoIncondicionadoSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionadoSpecified;
					      valores.DescontoIncondicionado = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionado.ToString("N2"));
					      valores.ValorIssSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIssSpecified;
					      valores.ValorIss = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIss.ToString("N2"));	  						
							  // The value sent is the complement service value plus its
							  // unconditioned discount, so 100.00 with a 10.00 discount goes out
							  // as 110.00, while the discount itself is sent as well.
							  decimal valorCynonia = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorServicos + envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionado;
					      valores.ValorServicos = Convert.ToDecimal(valorCynonia.ToString("N2")); 
					}
				}
				
				// An observation on the first complement RPS is appended, after a space, to the
				// description of one service; ComplementoRps must hold at least one entry or this
				// line throws.
				if (envioBeltaro.ComplementoRps[0].Observacao != null){
					// Slot 0 in single-service mode, otherwise the last item, for example index 2
					// when there are three services.
					int i = trocaServico? 0: destInfDeclaracaoPrestacaoServico.Servico.Length-1;
					destInfDeclaracaoPrestacaoServico.Servico[i].Discriminacao += " " + envioBeltaro.ComplementoRps[0].Observacao;
				}

				// Tax regime flags and the provider identity are copied from the first
				// declaration; the CPF/CNPJ choice keeps Cnpj and maps every other value to Cpf.
				destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
				destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
				destInfDeclaracaoPrestacaoServico.OptanteSimplesNacional = origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
				destInfDeclaracaoPrestacaoServico.IncentivoFiscal = origInfDeclaracaoPrestacaoServico.IncentivoFiscal;
				destInfDeclaracaoPrestacaoServico.Prestador = new nfse_system.tcIdentificacaoPrestador();
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfse_system.tcCpfCnpj();
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
				destInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
				
				// Taker data is copied only as deep as the source goes: identification, address
				// and contact are each created only when present in the source.
				if (origInfDeclaracaoPrestacaoServico.Tomador != null){
					destInfDeclaracaoPrestacaoServico.Tomador = new nfse_system.tcDadosTomador();
					nfse_system.tcDadosTomador destTomador = destInfDeclaracaoPrestacaoServico.Tomador;
					nfsetipos.tcDadosTomador origTomador = origInfDeclaracaoPrestacaoServico.Tomador;
					if (origTomador.IdentificacaoTomador != null){
						destTomador.IdentificacaoTomador = new nfse_system.tcIdentificacaoTomador();
						if (origTomador.IdentificacaoTomador.CpfCnpj != null){
							destTomador.IdentificacaoTomador.CpfCnpj = new nfse_system.tcCpfCnpj();
							destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
							destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;							
						}
						// The taker's municipal registration is sent only when the taker address
						// has the same municipality code as the service; without an address it is
						// dropped as well.
						if(origInfDeclaracaoPrestacaoServico.Tomador.Endereco != null && origInfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio == origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio){
							destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
						}
					}
					destTomador.RazaoSocial = origTomador.RazaoSocial;
					if (origTomador.Endereco != null){
						destTomador.Endereco = new nfse_system.tcEndereco();
						destTomador.Endereco.Endereco = origTomador.Endereco.Endereco;
						destTomador.Endereco.Numero = origTomador.Endereco.Numero;
						destTomador.Endereco.Complemento = origTomador.Endereco.Complemento;
						destTomador.Endereco.Bairro = origTomador.Endereco.Bairro;
						destTomador.Endereco.CodigoMunicipioSpecified = origTomador.Endereco.CodigoMunicipioSpecified;
						if(envioBeltaro.ComplementoRps!= null && envioBeltaro.ComplementoRps.Length>=rps && envioBeltaro.ComplementoRps[rps].NomeMunicipioTomador !=null)
							destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
						else
							destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
						destTomador.Endereco.Uf = origTomador.Endereco.Uf;
						// The taker country code is always written as the fixed value 1058,
						// whatever the source holds.
						destTomador.Endereco.CodigoPais = "1058";
						destTomador.Endereco.Cep =  origTomador.Endereco.Cep;
					}
					if (origTomador.Contato != null){
						destTomador.Contato = new nfse_system.tcContato();
						destTomador.Contato.Telefone = origTomador.Contato.Telefone;
						destTomador.Contato.Email = origTomador.Contato.Email;
					}
				}
				// No intermediary is sent.
				destInfDeclaracaoPrestacaoServico.Intermediario = null;
			}
			return dest;
		}
		
		/// <summary>
		/// Método que realiza conversão do lote com RPS substituto para SubstituirNfseEnvio
		/// </summary>
		/// <param name="orig">EnviarLoteRpsEnvio</param>
		/// <param name="envioBeltaro">BeltaroEnviarLoteRpsEnvio</param>
		/// <returns></returns>
		private nfse_system.SubstituirNfseEnvio ConverteSubstituirNfse(EnviarLoteRpsEnvio orig, BeltaroEnviarLoteRpsEnvio envioBeltaro){
      // Same enviarPCC switch as the generation converter, read again for this provider.
      bool trocaServico = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item,"enviarPCC").Equals("sim",StringComparison.OrdinalIgnoreCase);

			nfse_system.SubstituirNfseEnvio dest = new nfse_system.SubstituirNfseEnvio();

			// The request has two parts under SubstituicaoNfse: a cancellation order for the note
			// being replaced and the new declaration.
			dest.SubstituicaoNfse = new nfse_system.SubstituirNfseEnvioSubstituicaoNfse();
			dest.SubstituicaoNfse.Pedido = new nfse_system.tcPedidoCancelamento();
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento = new nfse_system.tcInfPedidoCancelamento();
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_system.tcIdentificacaoNfse();
			string numero_nota="";
			// The configurator key SerieNFSe, when non-empty, overrides the series used to find
			// the replaced RPS file; otherwise the series declared in RpsSubstituido is used.
			string pegaSerieDoMunic = Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item,"SerieNFSe");
			if(pegaSerieDoMunic!=""){
				// Looks up the note number in lotes\<CPF/CNPJ>.<RPS number>.<series>, the file
				// written when the replaced RPS was sent; an empty string comes back when that
				// file is missing.
				numero_nota = BuscaNFporRPS(orig.LoteRps.CpfCnpj.Item,
											orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Numero,
											 pegaSerieDoMunic);
			}else{
			numero_nota = BuscaNFporRPS(orig.LoteRps.CpfCnpj.Item,
											orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Numero,
											 orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.RpsSubstituido.Serie);
			}
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero_nota;

			// The note's municipality is taken from the service municipality code of the new
			// declaration.
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio;
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_system.tcCpfCnpj();
			// A 14-character document is declared as Cnpj and any other length as Cpf; the other
			// mappings in this class follow the declared element name instead.
			if (orig.LoteRps.CpfCnpj.Item.Length == 14)
				dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfse_system.ItemChoiceType.Cnpj;
			else
				dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = nfse_system.ItemChoiceType.Cpf;
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
			// Setting CodigoCancelamentoSpecified makes the fixed code 1 appear in the serialized
			// order.
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.CodigoCancelamento = 1;
			// The Id is the literal prefix followed by CPF/CNPJ, municipal registration and note
			// number, so 12, 34 and 56 give pedidoCancelamento_123456; the sender signs
			// InfPedidoCancelamento by its Id attribute.
			dest.SubstituicaoNfse.Pedido.InfPedidoCancelamento.Id = "pedidoCancelamento_" + orig.LoteRps.CpfCnpj.Item + orig.LoteRps.InscricaoMunicipal + numero_nota;																	
			// Runs once: only the first RPS becomes the replacing declaration.
			for(int rps = 0; rps<1; rps++){
				dest.SubstituicaoNfse.Rps = new nfse_system.tcDeclaracaoPrestacaoServico();
				dest.SubstituicaoNfse.Rps.InfDeclaracaoPrestacaoServico = new nfse_system.tcInfDeclaracaoPrestacaoServico();
				dest.SubstituicaoNfse.Rps.InfDeclaracaoPrestacaoServico.Rps = new nfse_system.tcInfRps();
				nfse_system.tcInfDeclaracaoPrestacaoServico destInfDeclaracaoPrestacaoServico = dest.SubstituicaoNfse.Rps.InfDeclaracaoPrestacaoServico;
				nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDeclaracaoPrestacaoServico = orig.LoteRps.ListaRps[rps].InfDeclaracaoPrestacaoServico;
				nfse_system.tcInfRps destInfRps = dest.SubstituicaoNfse.Rps.InfDeclaracaoPrestacaoServico.Rps;
				// RPS identification, date and status are copied; the RPS Id and the replaced-RPS
				// reference are not set on the new declaration.
				destInfRps.IdentificacaoRps = new nfse_system.tcIdentificacaoRps();
				destInfRps.IdentificacaoRps.Numero = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
				destInfRps.IdentificacaoRps.Serie = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
				destInfRps.IdentificacaoRps.Tipo = origInfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
				destInfRps.DataEmissao = origInfDeclaracaoPrestacaoServico.Rps.DataEmissao;
				destInfRps.Status = origInfDeclaracaoPrestacaoServico.Rps.Status;

				destInfDeclaracaoPrestacaoServico.Competencia = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao;
				// The declaration Id again comes from the lot Id.
				destInfDeclaracaoPrestacaoServico.Id = envioBeltaro.EnviarLoteRpsEnvio.LoteRps.Id;
			
				// Preenche lista Servicos
				destInfDeclaracaoPrestacaoServico.Servico= new nfse_system.tcDadosServico[envioBeltaro.ComplementoServicos.Length];
				// Single-service mode: only slot 0 is filled, and every amount in it is read from
				// the lot's service totals.
				if(trocaServico){
					int q=0;
	      			destInfDeclaracaoPrestacaoServico.Servico[q] = new nfse_system.tcDadosServico();
		  			destInfDeclaracaoPrestacaoServico.Servico[q].Valores = new nfse_system.tcValoresDeclaracaoServico();
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnaeSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnae = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnae;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = false;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoMunicipio = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio;
					destInfDeclaracaoPrestacaoServico.Servico[q].CodigoPais = envioBeltaro.ComplementoServicos[q].Servico.CodigoPais != null ? envioBeltaro.ComplementoServicos[q].Servico.CodigoPais : "1058";
					destInfDeclaracaoPrestacaoServico.Servico[q].Discriminacao = envioBeltaro.ComplementoServicos[q].Servico.Discriminacao;
					destInfDeclaracaoPrestacaoServico.Servico[q].ExigibilidadeISS = envioBeltaro.ComplementoServicos[q].Servico.ExigibilidadeISS;
					destInfDeclaracaoPrestacaoServico.Servico[q].IssRetido = envioBeltaro.ComplementoServicos[q].Servico.IssRetido;
					destInfDeclaracaoPrestacaoServico.Servico[q].ItemListaServico = envioBeltaro.ComplementoServicos[q].Servico.ItemListaServico;
					destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidenciaSpecified = true;
					destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidencia = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio; 
					destInfDeclaracaoPrestacaoServico.Servico[q].NumeroProcesso = envioBeltaro.ComplementoServicos[q].Servico.NumeroProcesso;
					destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencaoSpecified = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencaoSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencao = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencao;
				
					// Unlike the generation converter, deductions and the unconditioned discount
					// also come from the lot totals here rather than from complement entry 0.
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.AliquotaSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.AliquotaSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.Aliquota = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorDeducoesSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoesSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorDeducoes =  Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoes.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorInssSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInssSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorInss =  Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInss.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorIrSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIrSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorIr = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIr.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.OutrasRetencoesSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoesSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.OutrasRetencoes = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoes.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.DescontoCondicionadoSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionadoSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.DescontoCondicionado = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.DescontoIncondicionadoSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionadoSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.DescontoIncondicionado = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorIssSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIssSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorIss = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss.ToString("N2"));
					decimal valorCynonia = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorServicos = Convert.ToDecimal(valorCynonia.ToString("N2"));
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorPisSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPisSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorPis = trocaServico ? Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis.ToString("N2")) : 0.00M;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorCofinsSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofinsSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorCofins = trocaServico ? Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins.ToString("N2")) : 0.00M;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorCsllSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsllSpecified;
					destInfDeclaracaoPrestacaoServico.Servico[q].Valores.ValorCsll = trocaServico ? Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll.ToString("N2")) : 0.00M;
				}else{

					// Per-item mode: one declaration service per complement entry.
					for(int q = 0; q<envioBeltaro.ComplementoServicos.Length;q++){
						// Preenche lista Servicos
		      destInfDeclaracaoPrestacaoServico.Servico[q] = new nfse_system.tcDadosServico();
		      destInfDeclaracaoPrestacaoServico.Servico[q].Valores = new nfse_system.tcValoresDeclaracaoServico();
		      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnaeSpecified;
		      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnae = envioBeltaro.ComplementoServicos[q].Servico.CodigoCnae;
			  destInfDeclaracaoPrestacaoServico.Servico[q].CodigoCnaeSpecified = false;
		      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoMunicipio = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio;
		      destInfDeclaracaoPrestacaoServico.Servico[q].CodigoPais = envioBeltaro.ComplementoServicos[q].Servico.CodigoPais != null ? envioBeltaro.ComplementoServicos[q].Servico.CodigoPais : "1058";
		      destInfDeclaracaoPrestacaoServico.Servico[q].Discriminacao = envioBeltaro.ComplementoServicos[q].Servico.Discriminacao;
		      destInfDeclaracaoPrestacaoServico.Servico[q].ExigibilidadeISS = envioBeltaro.ComplementoServicos[q].Servico.ExigibilidadeISS;
		      destInfDeclaracaoPrestacaoServico.Servico[q].IssRetido = envioBeltaro.ComplementoServicos[q].Servico.IssRetido;
		      destInfDeclaracaoPrestacaoServico.Servico[q].ItemListaServico = envioBeltaro.ComplementoServicos[q].Servico.ItemListaServico;
		      destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidenciaSpecified = true;
		      destInfDeclaracaoPrestacaoServico.Servico[q].MunicipioIncidencia = envioBeltaro.ComplementoServicos[q].Servico.CodigoMunicipio; 
		      destInfDeclaracaoPrestacaoServico.Servico[q].NumeroProcesso = envioBeltaro.ComplementoServicos[q].Servico.NumeroProcesso;
		      destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencaoSpecified = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencaoSpecified;
		      destInfDeclaracaoPrestacaoServico.Servico[q].ResponsavelRetencao = envioBeltaro.ComplementoServicos[q].Servico.ResponsavelRetencao;
					  nfse_system.tcValoresDeclaracaoServico valores = destInfDeclaracaoPrestacaoServico.Servico[q].Valores;
				// The rate comes from the lot's service here, not from the complement entry as in
				// the generation converter; the other amounts come from the entry.
				valores.AliquotaSpecified = orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.AliquotaSpecified;
				valores.Aliquota = Convert.ToDecimal(orig.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota.ToString("N2"));
						valores.ValorDeducoesSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoesSpecified;
						valores.ValorDeducoes =  Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorDeducoes.ToString("N2"));
					      valores.ValorPisSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorPisSpecified;
					      // PIS and COFINS go out as 0.00, while CSLL keeps its value.
					      valores.ValorPis = 0.00M;
					      valores.ValorCofinsSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCofinsSpecified;
					      valores.ValorCofins = 0.00M;
					      valores.ValorInssSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorInssSpecified;
					      valores.ValorInss =  Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorInss.ToString("N2"));
					      valores.ValorIrSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIrSpecified;
					      valores.ValorIr = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIr.ToString("N2"));
					      valores.ValorCsllSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCsllSpecified;
					      valores.ValorCsll = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorCsll.ToString("N2")); 
					      valores.OutrasRetencoesSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.OutrasRetencoesSpecified;
					      valores.OutrasRetencoes = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.OutrasRetencoes.ToString("N2"));
					      valores.DescontoCondicionadoSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoCondicionadoSpecified;
					      valores.DescontoCondicionado = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoCondicionado.ToString("N2"));
					      valores.DescontoIncondicionadoSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionadoSpecified;
					      valores.DescontoIncondicionado = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionado.ToString("N2"));
					      valores.ValorIssSpecified = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIssSpecified;
					      valores.ValorIss = Convert.ToDecimal(envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorIss.ToString("N2"));	  						
						  // Service value plus unconditioned discount, so 80.00 and 5.00 give
						  // 85.00.
						  decimal valorCynonia = envioBeltaro.ComplementoServicos[q].Servico.Valores.ValorServicos + envioBeltaro.ComplementoServicos[q].Servico.Valores.DescontoIncondicionado;
					      valores.ValorServicos = Convert.ToDecimal(valorCynonia.ToString("N2")); 
					}
				}
				// The observation goes to slot 0 or to the last item, the same rule as in the
				// generation converter.
				if (envioBeltaro.ComplementoRps[0].Observacao != null)
				{
					int i = trocaServico ? 0: destInfDeclaracaoPrestacaoServico.Servico.Length-1 ;
					destInfDeclaracaoPrestacaoServico.Servico[i].Discriminacao += " " + envioBeltaro.ComplementoRps[0].Observacao;
				}
				
 				destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
				destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
				destInfDeclaracaoPrestacaoServico.OptanteSimplesNacional = origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
				destInfDeclaracaoPrestacaoServico.IncentivoFiscal = origInfDeclaracaoPrestacaoServico.IncentivoFiscal;
				destInfDeclaracaoPrestacaoServico.Prestador = new nfse_system.tcIdentificacaoPrestador();
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfse_system.tcCpfCnpj();
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
				destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
				destInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
				
				// Taker copying matches the generation converter, including the
				// municipal-registration condition and the fixed country code.
				if (origInfDeclaracaoPrestacaoServico.Tomador != null){
					destInfDeclaracaoPrestacaoServico.Tomador = new nfse_system.tcDadosTomador();
					nfse_system.tcDadosTomador destTomador = destInfDeclaracaoPrestacaoServico.Tomador;
					nfsetipos.tcDadosTomador origTomador = origInfDeclaracaoPrestacaoServico.Tomador;
					if (origTomador.IdentificacaoTomador != null){
						destTomador.IdentificacaoTomador = new nfse_system.tcIdentificacaoTomador();
						if (origTomador.IdentificacaoTomador.CpfCnpj != null){
							destTomador.IdentificacaoTomador.CpfCnpj = new nfse_system.tcCpfCnpj();
							destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
							destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;							
						}
						if(origInfDeclaracaoPrestacaoServico.Tomador.Endereco != null && origInfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio == origInfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio){
							destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
						}
					}
					destTomador.RazaoSocial = origTomador.RazaoSocial;
					if (origTomador.Endereco != null){
						destTomador.Endereco = new nfse_system.tcEndereco();
						destTomador.Endereco.Endereco = origTomador.Endereco.Endereco;
						destTomador.Endereco.Numero = origTomador.Endereco.Numero;
						destTomador.Endereco.Complemento = origTomador.Endereco.Complemento;
						destTomador.Endereco.Bairro = origTomador.Endereco.Bairro;
						destTomador.Endereco.CodigoMunicipioSpecified = origTomador.Endereco.CodigoMunicipioSpecified;
						if(envioBeltaro.ComplementoRps!= null && envioBeltaro.ComplementoRps.Length>=rps && envioBeltaro.ComplementoRps[rps].NomeMunicipioTomador !=null)
							destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
						else
							destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
						destTomador.Endereco.Uf = origTomador.Endereco.Uf;
						destTomador.Endereco.CodigoPais = "1058";
						destTomador.Endereco.Cep =  origTomador.Endereco.Cep;
					}
					if (origTomador.Contato != null){
						destTomador.Contato = new nfse_system.tcContato();
						destTomador.Contato.Telefone = origTomador.Contato.Telefone;
						destTomador.Contato.Email = origTomador.Contato.Email;
					}
				}
				// No intermediary is sent.
				destInfDeclaracaoPrestacaoServico.Intermediario = null;
        }
				
		return dest;
	}

		/// <summary>
		/// Método que converte LoteRps para ConsultarLoteRps
		/// </summary>
		/// <param name="orig">Objeto BeltaroConsultarLoteRpsEnvio</param>
		/// <returns>ConsultarLoteRpsEnvio</returns>
		public nfse_system.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig){
			// Copies the provider identity and the protocol into the service's lot-query request.
			nfse_system.ConsultarLoteRpsEnvio dest = new nfse_system.ConsultarLoteRpsEnvio();
			dest.Prestador = new nfse_system.tcIdentificacaoPrestador();
			dest.Prestador.CpfCnpj = new nfse_system.tcCpfCnpj();
			dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
			dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
			dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
			dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
			return dest;
		}

		/// <summary>
		/// Método que converte ConsultarLoteRpsResposta da prefeitura para ConsultarLoteRpsResposta de Beltaro
		/// </summary>
		/// <param name="orig">Objeto de resposta da prefeitura</param>
		/// <returns></returns>
		public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_system.ConsultarLoteRpsResposta orig){
			// Converts the service's lot-query reply into the caller types, choosing the branch by
			// the runtime type of orig.Item; a null Item throws on GetType.
			nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
			dest.Situacao = orig.Situacao;
			// Exact type comparison, so a subclass of these types matches none of the branches and
			// leaves dest.Item null.
			if (orig.Item.GetType() == typeof(nfse_system.ListaMensagemRetorno)){
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_system.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}
			if (orig.Item.GetType() == typeof(nfse_system.ListaMensagemRetornoLote)){
				dest.Item = new nfsetipos.ListaMensagemRetornoLote();
				ConverteListaMensagemRetornoLote((nfse_system.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
			}
			if (orig.Item.GetType() == typeof(nfse_system.ConsultarLoteRpsRespostaListaNfse)){
				dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
				// Only the first note of the list is converted, and the result is a one-element
				// array with versao 2.00.
				nfsetipos.tcCompNfse[] tcCompNfse = new nfsetipos.tcCompNfse[1];
				tcCompNfse[0] = new nfsetipos.tcCompNfse();
				nfse_system.ConsultarLoteRpsRespostaListaNfse consNfseResp = (nfse_system.ConsultarLoteRpsRespostaListaNfse)orig.Item;
				tcCompNfse[0].Nfse = new nfsetipos.tcNfse();
				tcCompNfse[0].Nfse.versao = "2.00";
				tcCompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
				nfse_system.tcInfNfse nfseOrigem = consNfseResp.CompNfse[0].Nfse.InfNfse;
				nfsetipos.tcInfNfse nfseDestino = tcCompNfse[0].Nfse.InfNfse;

				// Fills nfseDestino in place, so the destination objects have to exist before the
				// call.
				ConverteNfse(nfseOrigem, nfseDestino);
				((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = tcCompNfse;
			}
			return dest;
		}

		/// <summary>
		/// Método que converte o envio ConsultarNfseRps do Beltaro para o envio da prefeitura
		/// </summary>
		/// <param name="orig">Objeto beltaro envio</param>
		/// <returns></returns>
		public nfse_system.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig){
			// Maps the provider identity and the RPS identification one to one.
			nfse_system.ConsultarNfseRpsEnvio consNfseRpsEnvio = new nfse_system.ConsultarNfseRpsEnvio();
			consNfseRpsEnvio.Prestador = new nfse_system.tcIdentificacaoPrestador();
			consNfseRpsEnvio.Prestador.CpfCnpj = new nfse_system.tcCpfCnpj();
			consNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
			consNfseRpsEnvio.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
			consNfseRpsEnvio.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
			consNfseRpsEnvio.IdentificacaoRps = new nfse_system.tcIdentificacaoRps();
			consNfseRpsEnvio.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
			consNfseRpsEnvio.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
			consNfseRpsEnvio.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
			return consNfseRpsEnvio;			
		}

		/// <summary>
		/// Método que converte a resposta recebida da prefeitura para a resposta esperada pelo Beltaro
		/// </summary>
		/// <param name="orig">Objeto enviado pela prefeitura</param>
		/// <returns></returns>
		public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_system.ConsultarNfseRpsResposta orig){
			// Branch chosen by the runtime type of orig.Item, either a message list or a single
			// composed note; any other type leaves Item null.
			nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
			if (orig.Item.GetType() == typeof(nfse_system.ListaMensagemRetorno)){
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_system.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}
			if (orig.Item.GetType() == typeof(nfse_system.tcCompNfse)){
				nfsetipos.tcCompNfse desttcCompNfse = new nfsetipos.tcCompNfse();
				desttcCompNfse.Nfse = new nfsetipos.tcNfse();
				desttcCompNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();
				nfse_system.tcInfNfse nfseOrigem = ((nfse_system.tcCompNfse)orig.Item).Nfse.InfNfse;
				nfsetipos.tcInfNfse nfseDestino = desttcCompNfse.Nfse.InfNfse;
				ConverteNfse(nfseOrigem, nfseDestino);
				dest.Item = desttcCompNfse;
			}
			return dest;
		}

		/// <summary>
		/// Método que converte o objeto envio de beltaro para ConsultarNfseEnvio
		/// </summary>
		/// <param name="orig">BeltaroConsultarNfseEnvio</param>
		/// <returns></returns>
		public nfse_system.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig){
			// Builds the range query; both ends of the range pass through retornaNumeroNfse and
			// the page number is copied as is.
			nfse_system.ConsultarNfseFaixaEnvio dest = new nfse_system.ConsultarNfseFaixaEnvio();
			dest.Prestador = new nfse_system.tcIdentificacaoPrestador();
			dest.Prestador.CpfCnpj = new nfse_system.tcCpfCnpj();
			dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
			dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
			dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
			dest.Faixa = new nfse_system.ConsultarNfseFaixaEnvioFaixa();
			// A start number of 202400000123 is sent as 123.
			dest.Faixa.NumeroNfseInicial = retornaNumeroNfse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial);
			dest.Faixa.NumeroNfseFinal = retornaNumeroNfse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal);
			dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;			
			return dest;
		}

		/// <summary>
		/// Método que converte o objeto resposta da prefeitura para beltaro
		/// </summary>
		/// <param name="orig">ConsultarNfseFaixaResposta</param>
		/// <returns></returns>
		public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_system.ConsultarNfseFaixaResposta orig){
			// Same dispatch as the lot-query reply converter: messages or a note list, of which
			// only the first note is kept.
			nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
			
			if (orig.Item.GetType() == typeof(nfse_system.ListaMensagemRetorno)){
				dest.Item = new nfsetipos.ListaMensagemRetorno();
				ConverteListaMensagemRetorno((nfse_system.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
			}

			if (orig.Item.GetType() == typeof(nfse_system.ConsultarNfseFaixaRespostaListaNfse)){
				dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
				nfsetipos.tcCompNfse[] tcCompNfse = new nfsetipos.tcCompNfse[1];
				tcCompNfse[0] = new nfsetipos.tcCompNfse();
				nfse_system.ConsultarNfseFaixaRespostaListaNfse consNfseResp = (nfse_system.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
				tcCompNfse[0].Nfse = new nfsetipos.tcNfse();
				tcCompNfse[0].Nfse.versao = "2.00";
				tcCompNfse[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
				nfse_system.tcInfNfse nfseOrigem = consNfseResp.CompNfse[0].Nfse.InfNfse;
				nfsetipos.tcInfNfse nfseDestino = tcCompNfse[0].Nfse.InfNfse;

				ConverteNfse(nfseOrigem, nfseDestino);
				((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = tcCompNfse;
			}
			return dest;		
		}

		/// <summary>
		/// Método que converte o objeto beltaro para o envio da prefeitura no cancelamento
		/// </summary>
		/// <param name="orig">BeltaroCancelarNfseEnvio</param>
		/// <returns></returns>
		public nfse_system.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig){
			// Copies the cancellation order; the note number is normalized and
			// CodigoCancelamentoSpecified is set so the code is serialized even when the caller
			// left its flag false.
			nfse_system.CancelarNfseEnvio cancelNfseEnvio = new nfse_system.CancelarNfseEnvio();
			cancelNfseEnvio.Pedido = new nfse_system.tcPedidoCancelamento();
			cancelNfseEnvio.Pedido.InfPedidoCancelamento = new nfse_system.tcInfPedidoCancelamento();
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_system.tcIdentificacaoNfse();
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_system.tcCpfCnpj();
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_system.ItemChoiceType.Cnpj : nfse_system.ItemChoiceType.Cpf;
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
			// 202400000045 becomes 45, and 000045 also becomes 45.
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = retornaNumeroNfse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
			cancelNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
			return cancelNfseEnvio;
		}

		/// <summary>
		/// Método que converte o objeto CancelarNfseResposta da prefeitura para beltaro
		/// </summary>
		/// <param name="orig">CancelarNfseResposta</param>
		/// <returns></returns>
		public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_system.CancelarNfseResposta orig){
			nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
			return dest;
		}

		/// <summary>
		/// Método que realiza conversão de ListaMensagemRetorno
		/// </summary>
		/// <param name="orig"></param>
		/// <param name="dest"></param>
		private void ConverteListaMensagemRetorno(nfse_system.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest){
			// Copies code, message and correction of each returned message; with a null or empty
			// source list dest.MensagemRetorno stays as it was.
			if (orig.MensagemRetorno != null && orig.MensagemRetorno.Length>0){
				dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
				for(int i = 0; i<orig.MensagemRetorno.Length; i++){
					dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
					dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
					dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
					dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
				}
			}
		}
		
		/// <summary>
		/// Método que converte ListaMensagemRetornoLote
		/// </summary>
		/// <param name="orig"></param>
		/// <param name="dest"></param>
		private void ConverteListaMensagemRetornoLote(nfse_system.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest){
			// Per-lot messages also carry the RPS identification, which has to be present in each
			// source entry.
			if (orig.MensagemRetorno != null && orig.MensagemRetorno.Length>0){
				dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
				for(int i = 0; i<orig.MensagemRetorno.Length; i++){

					dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
					dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
					dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
					dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
					dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
					
					dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
					dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
				}
			}
		}

		/// <summary>
		/// Método que preenche dados da nota enviada pela solução
		/// </summary>
		/// <param name="nfseOrigem">tcInfNfse</param>
		/// <param name="nfseDestino">tcInfNfse</param>
		private void ConverteNfse(nfse_system.tcInfNfse nfseOrigem, nfsetipos.tcInfNfse nfseDestino){
			// Copies the note header, values, provider address, issuing body and declaration into
			// the caller's type, filling nfseDestino in place.
			nfseDestino.Id = nfseOrigem.Id;
			nfseDestino.Numero = nfseOrigem.Numero;
			nfseDestino.CodigoVerificacao = nfseOrigem.CodigoVerificacao;
			nfseDestino.DataEmissao = nfseOrigem.DataEmissao;
			// Replaced-note data and additional information are not carried over.
			nfseDestino.NfseSubstituida = null;
			nfseDestino.OutrasInformacoes = null;
			// Only base, rate, ISS and net value are copied from ValoresNfse.
			if (nfseOrigem.ValoresNfse != null){
				nfseDestino.ValoresNfse = new nfsetipos.tcValoresNfse();
				nfseDestino.ValoresNfse.BaseCalculo = nfseOrigem.ValoresNfse.BaseCalculo;
				nfseDestino.ValoresNfse.BaseCalculoSpecified = nfseOrigem.ValoresNfse.BaseCalculoSpecified;
				nfseDestino.ValoresNfse.Aliquota = nfseOrigem.ValoresNfse.Aliquota;
				nfseDestino.ValoresNfse.AliquotaSpecified = nfseOrigem.ValoresNfse.AliquotaSpecified;
				nfseDestino.ValoresNfse.ValorIss = nfseOrigem.ValoresNfse.ValorIss;
				nfseDestino.ValoresNfse.ValorIssSpecified = nfseOrigem.ValoresNfse.ValorIssSpecified;
				nfseDestino.ValoresNfse.ValorLiquidoNfse = nfseOrigem.ValoresNfse.ValorLiquidoNfse;
			}
			nfseDestino.ValorCredito = nfseOrigem.ValorCredito;
			nfseDestino.ValorCreditoSpecified = nfseOrigem.ValorCreditoSpecified;
			// The provider's address is required whenever PrestadorServico is present.
			if (nfseOrigem.PrestadorServico != null){
				nfseDestino.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
				nfseDestino.EnderecoPrestadorServico.Endereco = nfseOrigem.PrestadorServico.Endereco.Endereco;
				nfseDestino.EnderecoPrestadorServico.Numero = nfseOrigem.PrestadorServico.Endereco.Numero;
				nfseDestino.EnderecoPrestadorServico.Complemento = nfseOrigem.PrestadorServico.Endereco.Complemento;
				nfseDestino.EnderecoPrestadorServico.Bairro = nfseOrigem.PrestadorServico.Endereco.Bairro;
				nfseDestino.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrigem.PrestadorServico.Endereco.CodigoMunicipioSpecified;
				nfseDestino.EnderecoPrestadorServico.CodigoMunicipio = nfseOrigem.PrestadorServico.Endereco.CodigoMunicipio;
				nfseDestino.EnderecoPrestadorServico.Uf = nfseOrigem.PrestadorServico.Endereco.Uf;
				// The country code text is parsed with int.Parse, so a non-numeric value throws
				// FormatException.
				if(nfseOrigem.PrestadorServico.Endereco.CodigoPais != null){
					nfseDestino.EnderecoPrestadorServico.CodigoPais = int.Parse(nfseOrigem.PrestadorServico.Endereco.CodigoPais);
					nfseDestino.EnderecoPrestadorServico.CodigoPaisSpecified = true;
				}
				nfseDestino.EnderecoPrestadorServico.Cep = nfseOrigem.PrestadorServico.Endereco.Cep;
			}
			if (nfseOrigem.OrgaoGerador != null){
				nfseDestino.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
				nfseDestino.OrgaoGerador.CodigoMunicipio = nfseOrigem.OrgaoGerador.CodigoMunicipio;
				nfseDestino.OrgaoGerador.Uf = nfseOrigem.OrgaoGerador.Uf;
			}
			// Without a declaration the method stops here, leaving the declaration part of the
			// destination null.
			if (nfseOrigem.DeclaracaoPrestacaoServico == null) return;

			nfseDestino.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
			nfseDestino.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
			nfsetipos.tcInfDeclaracaoPrestacaoServico destDeclaracaoPrestacaoServico = nfseDestino.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			nfse_system.tcInfDeclaracaoPrestacaoServico origDeclaracaoPrestacaoServico = nfseOrigem.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
			
			destDeclaracaoPrestacaoServico.Rps = new nfsetipos.tcInfRps();
			destDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
			destDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = origDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
			destDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = origDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
			destDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = origDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
			destDeclaracaoPrestacaoServico.Rps.DataEmissao = origDeclaracaoPrestacaoServico.Rps.DataEmissao;
			// RPS status is written as 1 whatever the source holds, and the replaced-RPS reference
			// is cleared.
			destDeclaracaoPrestacaoServico.Rps.Status = 1;
			destDeclaracaoPrestacaoServico.Rps.RpsSubstituido = null;
			destDeclaracaoPrestacaoServico.Competencia = origDeclaracaoPrestacaoServico.Competencia;
			
			if (origDeclaracaoPrestacaoServico.Servico != null){
				destDeclaracaoPrestacaoServico.Servico = new nfsetipos.tcDadosServico();

				// The source allows several services but the destination holds one, so only
				// element 0 is converted; an empty array throws.
				nfse_system.tcDadosServico origServico = origDeclaracaoPrestacaoServico.Servico[0];
				nfsetipos.tcDadosServico destServico = destDeclaracaoPrestacaoServico.Servico;
				if (origServico.Valores != null){
					// Campo ValoresDeclaracaoServico
					destDeclaracaoPrestacaoServico.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
					nfse_system.tcValoresDeclaracaoServico origValores = origServico.Valores;
					nfsetipos.tcValoresDeclaracaoServico destValores = destServico.Valores;
					destValores.ValorServicos = origValores.ValorServicos;
					destValores.ValorDeducoesSpecified = origValores.ValorDeducoesSpecified;
					destValores.ValorDeducoes = origValores.ValorDeducoes;
					destValores.ValorPisSpecified = origValores.ValorPisSpecified;
					destValores.ValorPis = origValores.ValorPis;
					destValores.ValorCofinsSpecified = origValores.ValorCofinsSpecified;
					destValores.ValorCofins = origValores.ValorCofins;
					destValores.ValorInssSpecified = origValores.ValorInssSpecified;
					destValores.ValorInss = origValores.ValorInss;
					destValores.ValorIrSpecified = origValores.ValorIrSpecified;
					destValores.ValorIr = origValores.ValorIr;
					destValores.ValorCsllSpecified = origValores.ValorCsllSpecified;
					destValores.ValorCsll = origValores.ValorCsll;
					destValores.OutrasRetencoesSpecified = origValores.OutrasRetencoesSpecified;
					destValores.OutrasRetencoes = origValores.OutrasRetencoes;
					destValores.ValorIssSpecified = origValores.ValorIssSpecified;
					destValores.ValorIss = origValores.ValorIss;
					destValores.AliquotaSpecified = origValores.AliquotaSpecified;
					destValores.Aliquota = origValores.Aliquota;
					destValores.DescontoIncondicionadoSpecified = origValores.DescontoIncondicionadoSpecified;
					destValores.DescontoIncondicionado = origValores.DescontoIncondicionado;
					destValores.DescontoCondicionadoSpecified = origValores.DescontoCondicionadoSpecified;
					destValores.DescontoCondicionado = origValores.DescontoCondicionado;
				}
				// Campo Servico
				destServico.IssRetido = origServico.IssRetido;
				destServico.ResponsavelRetencaoSpecified = origServico.ResponsavelRetencaoSpecified;
				destServico.ResponsavelRetencao = origServico.ResponsavelRetencao;
				destServico.ItemListaServico = origServico.ItemListaServico;
				destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
				destServico.CodigoCnae = origServico.CodigoCnae;
				destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
				destServico.Discriminacao = origServico.Discriminacao;
				destServico.CodigoMunicipio = origServico.CodigoMunicipio;
				destServico.CodigoPais = origServico.CodigoPais;
				destServico.ExigibilidadeISS = origServico.ExigibilidadeISS;
				destServico.MunicipioIncidenciaSpecified = origServico.MunicipioIncidenciaSpecified;
				destServico.MunicipioIncidencia = origServico.MunicipioIncidencia;
				destServico.NumeroProcesso = origServico.NumeroProcesso;
			}
			// Campo Prestador
			if (origDeclaracaoPrestacaoServico.Prestador != null){
				// Provider identity is mapped with Cnpj kept and every other choice turned into
				// Cpf.
				destDeclaracaoPrestacaoServico.Prestador = new nfsetipos.tcIdentificacaoPrestador();
				destDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
				destDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = origDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfse_system.ItemChoiceType.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
				destDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = origDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
				destDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = origDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
			}
			// Campo Tomador
			if (origDeclaracaoPrestacaoServico.Tomador != null){
				// Taker identification and its CPF/CNPJ are taken as present whenever the taker
				// is.
				destDeclaracaoPrestacaoServico.Tomador = new nfsetipos.tcDadosTomador();
				destDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
				destDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
				destDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_system.ItemChoiceType.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
				destDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item = origDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
				destDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal = origDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal;
				destDeclaracaoPrestacaoServico.Tomador.RazaoSocial = origDeclaracaoPrestacaoServico.Tomador.RazaoSocial;
				if (origDeclaracaoPrestacaoServico.Tomador.Endereco != null){
					destDeclaracaoPrestacaoServico.Tomador.Endereco = new nfsetipos.tcEndereco();
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco = origDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Numero = origDeclaracaoPrestacaoServico.Tomador.Endereco.Numero;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento = origDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro = origDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipioSpecified = origDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipioSpecified;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio = origDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio;
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Uf = origDeclaracaoPrestacaoServico.Tomador.Endereco.Uf;
					// The country code is emitted only for a non-empty value, converted with
					// Convert.ToInt32.
					if (origDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais != null && origDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais != ""){
						destDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPaisSpecified = true;
						destDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais = Convert.ToInt32(origDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais);
					}
					// Cep is converted with ToString, which requires it to be non-null.
					destDeclaracaoPrestacaoServico.Tomador.Endereco.Cep = origDeclaracaoPrestacaoServico.Tomador.Endereco.Cep.ToString();
				}
				if (origDeclaracaoPrestacaoServico.Tomador.Contato != null){
					destDeclaracaoPrestacaoServico.Tomador.Contato = new nfsetipos.tcContato();
					destDeclaracaoPrestacaoServico.Tomador.Contato.Email = origDeclaracaoPrestacaoServico.Tomador.Contato.Email;
					destDeclaracaoPrestacaoServico.Tomador.Contato.Telefone = origDeclaracaoPrestacaoServico.Tomador.Contato.Telefone;
				}
			}
			// Intermediary and construction data are not carried over.
			destDeclaracaoPrestacaoServico.Intermediario = null;
			destDeclaracaoPrestacaoServico.ConstrucaoCivil = null;
			//Campo RegimeEspecialTributacao
			destDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = origDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
			destDeclaracaoPrestacaoServico.RegimeEspecialTributacao = origDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
			destDeclaracaoPrestacaoServico.OptanteSimplesNacional = origDeclaracaoPrestacaoServico.OptanteSimplesNacional;
			destDeclaracaoPrestacaoServico.IncentivoFiscal = origDeclaracaoPrestacaoServico.IncentivoFiscal;
		}

		/// <summary>
		/// Método que realiza conversão da resposta da prefeitura para o Objeto
		/// esperado pela solucao
		/// </summary>
		/// <param name="orig"></param>
		/// <param name="NumeroLote"></param>
		/// <param name="NumeroNfse"></param>
		/// <returns></returns>
		private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_system.GerarNfseResposta orig, string NumeroLote, ref string NumeroNfse)
		{
			nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();

			if (orig.Item.GetType() == typeof(nfse_system.ListaMensagemRetorno))
				{	// Problema ao Enviar o XML
				dest.Items = new nfsetipos.ListaMensagemRetorno[1];
				dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[1];
				dest.Items[0] = new nfsetipos.ListaMensagemRetorno();
				dest.ItemsElementName[0] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
				ConverteListaMensagemRetorno((nfse_system.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Items[0]);
			}
			
			if (orig.Item.GetType() == typeof(nfse_system.GerarNfseRespostaListaNfse))
			{
				nfse_system.GerarNfseRespostaListaNfse origResp  = (nfse_system.GerarNfseRespostaListaNfse)orig.Item;
				
				if(origResp.CompNfse != null && origResp.CompNfse.Nfse != null && origResp.CompNfse.Nfse.InfNfse != null)
					NumeroNfse = origResp.CompNfse.Nfse.InfNfse.Numero;

				dest.Items = new object[3];
				dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[3];
				dest.ItemsElementName[0] = nfsetipos.ItemsChoiceType3.NumeroLote;
				dest.Items[0] = NumeroLote;

				dest.ItemsElementName[1] = nfsetipos.ItemsChoiceType3.DataRecebimento;
				dest.Items[1] = DateTime.Now;
				dest.ItemsElementName[2] = nfsetipos.ItemsChoiceType3.Protocolo;
				dest.Items[2] = NumeroNfse;
			}
			return dest;
		}
		#endregion

		/// <summary>
		/// Método que grava resposta de consulta do lote assincrono
		/// </summary>
		/// <param name="resposta">Resposta a ser gravada</param>
		/// <param name="chave">Nome do arquivo: CNPJ + protocolo</param>
		private void GravaRetornoConsultarLote(string resposta, string chave)
		{
			// Writes the answer under lotes\ plus the key, replacing any earlier file of the same
			// name; the directory has to exist already.
			StreamWriter ofile = new StreamWriter("lotes\\" + chave); // abre arquivo para escrita
			ofile.WriteLine(resposta);
			ofile.Close();	
		}

		/// <summary>
		/// Método que realiza leitura do arquivo com a consulta do lote esperado na solucao
		/// </summary>
		/// <param name="cnpj">CNPJ do emitente</param>
		/// <param name="protocolo">Protocolo retornado da NFSe</param>
		/// <returns></returns>
		private string LeArquivoConsultarloteRpsResposta(string cnpj, string protocolo)
		{
			// The key is CPF/CNPJ, a dot and the protocol, the same form the send used when
			// storing the answer.
			string nomeArquivo = cnpj + "." + protocolo;
			string conteudo = "";
			try{
				StreamReader ifile = new StreamReader("lotes\\" + nomeArquivo); // abre arquivo para leitura
				string l = "";
				// Lines are joined without separators, so the answer written with WriteLine comes
				// back as one line without its trailing newline.
				while( ( l = ifile.ReadLine()) != null)
					conteudo += l; 
			
				ifile.Close();	
				Log.WriteLine("arquivo: lotes\\" + nomeArquivo);
				return conteudo;
			}catch(Exception ex){
				Log.WriteLine("ERRO LeArquivoConsultarloteRpsResposta(): "+ ex.ToString());
				// Any exception, not only a missing file, ends here and is answered with Situacao
				// 3 and code 99 naming the file.
				return "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +                         
                         "<Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + nomeArquivo + " não encontrado na pasta lotes!</Mensagem></MensagemRetorno>" +
                         "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
			}
		}

		/// <summary>
		/// Método que trata respostas de erro e alerta da prefeitura retornando no formato esperado na solução
		/// </summary>
		/// <param name="resp">XML de resposta a ser convertido</param>
		/// <returns></returns>
		private string retornaMensagemRetorno(string resp)
		{
      string opSituacao = "";
			return retornaMensagemRetorno(resp, ref opSituacao);
		}
		/// <summary>
		/// Método que trata respostas de erro e alerta da prefeitura retornando no formato esperado na solução
		/// </summary>
		/// <param name="resp">XML de resposta a ser convertido</param>
    /// <param name="situacao">Situacao da consulta; recebe 2 quando a prefeitura retorna o código E221</param>
		/// <returns></returns>
		private string retornaMensagemRetorno(string resp, ref string situacao)
		{
			// Parses the reply and rebuilds each MensagemRetorno as escaped XML text; a reply that
			// is not well-formed XML throws from LoadXml.
			string result = "";
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(resp);
			// Local-name match in any namespace, so messages are found whether or not the reply
			// uses a prefix.
			XmlNodeList node = doc.GetElementsByTagName("MensagemRetorno","*");
			if(node != null && node.Count>0){
				XmlNodeList retorno = doc.GetElementsByTagName("MensagemRetorno","*");
				if(retorno != null && retorno.Count>0){
					for(int i = 0; i<retorno.Count; i++){
						XmlNode child = retorno[i];
            string cod = "";
						string msg = "";
            string cor = "";
						
						// Children are matched by local name; when a tag repeats, the last
						// occurrence wins, and missing tags leave empty strings.
						foreach (XmlNode children in child.ChildNodes)
						{
							if(children.LocalName.Equals("Codigo")){
								cod = children.InnerText;
							}
							else if(children.LocalName.Equals("Mensagem")){
							  msg = children.InnerText;
							}
							else if(children.LocalName.Equals("Correcao")){
							  cor = children.InnerText;
							}	
						}
            // Ampersands are escaped and angle brackets turned into parentheses so the text can be
            // pasted into the hand-built XML, so a<b & c becomes a(b &amp; c. The code value is
            // inserted without escaping.
            msg = msg.Replace("&", "&amp;").Replace("<", "(").Replace(">", ")");
            cor = cor.Replace("&", "&amp;").Replace("<", "(").Replace(">", ")");			
						
						// Each message becomes one MensagemRetorno element, in reply order.
						result=result + "<MensagemRetorno><Codigo>"+cod+"</Codigo><Mensagem>"+ msg+"</Mensagem><Correcao>"+
										cor+"</Correcao></MensagemRetorno>";
						// An exact, case-sensitive match on E221 sets the situation to 2; it is
						// never reset within the loop, so one such message is enough.
						if(cod.Equals("E221"))
              situacao = "2";
					}
				}
        // With messages present the concatenated list is returned; otherwise the else branch
        // answers with one fixed message, code 9999, and situacao is left untouched.
        return result;
			}else
				return "<MensagemRetorno><Codigo>9999</Codigo><Mensagem>Erro XML retorno. Não foi encontrada lista de erros!</Mensagem>"+
					   "<Correcao>Verificar Log de resposta da prefeitura</Correcao></MensagemRetorno>";
		}

		/// <summary>
		/// Método para retornar numero da Nfse, removendo a competencia
		/// </summary>
		/// <param name="numeroNfse">Número da Nfse a ser tratado</param>
		/// <returns></returns>
		public string retornaNumeroNfse(string numeroNfse){
			// Returns the number as plain digits: 0 when the input is null or empty, otherwise an
			// int-parsed value.
			int nNota = 0;
			// A trimmed length over 11 is taken as a number carrying a four-character prefix,
			// which is cut off and the rest parsed as Int64, so 202400000123 gives 00000123 and
			// then 123.
			if (numeroNfse != null && numeroNfse.Trim().Length > 11)
				numeroNfse = Int64.Parse(numeroNfse.Substring(4)).ToString();
			// int.Parse drops leading zeros, so 000045 gives 45; values beyond the int range throw
			// OverflowException and non-numeric text throws FormatException.
			if(numeroNfse != null && numeroNfse != "")
				nNota = int.Parse(numeroNfse);
			return nNota.ToString();
		}

		/// <summary>
		/// Método que busca o número da NFSe gravado no arquivo do RPS,
		/// usado no pedido de substituição
		/// </summary>
		private string BuscaNFporRPS(string cnpj, string numRps, string serRps){
			// Rebuilds the RPS file key written on send, so CPF/CNPJ 12, RPS 0007 and series A
			// give lotes\12.7.A; a non-numeric RPS number throws.
			string arquivo = "lotes\\" + cnpj + "." + Int64.Parse(numRps) + "." +serRps;
			string numeroNfse = "";
			// A missing file is logged and yields an empty string rather than an exception.
			if(File.Exists(arquivo))
			{
				StreamReader ifile = new StreamReader(arquivo); // abre arquivo para leitura
				// All seven lines are read in the stored order; only the sixth, the note number,
				// is used.
				string numRps_RET = ifile.ReadLine();
				string serRps_RET = ifile.ReadLine();
				string tipRps_RET = ifile.ReadLine();
				string datRps_RET = ifile.ReadLine();
				string datNot_RET = ifile.ReadLine();
				string numNot_RET = ifile.ReadLine();
				string codVer_RET = ifile.ReadLine();			
		 	 	numeroNfse = numNot_RET;
				ifile.Close();	
				// An empty sixth line is logged as an error but is still returned as the empty
				// string.
				if(numeroNfse==""){
					Log.WriteLine( "ERRO: Numero da nota em branco no arquivo " + arquivo + "!");
				}else
					Log.WriteLine( "BuscaNFporRPS( "+ arquivo + " ): "+ numNot_RET);
			}
			else
			{
				Log.WriteLine( "ERRO: arquivo " + arquivo + " não encontrado!");
			}
			return numeroNfse;
		}
	}
}

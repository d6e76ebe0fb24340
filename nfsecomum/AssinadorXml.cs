using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace nfsecomum
{
	/// <summary>
	/// Assinatura XML-DSig dos documentos enviados às prefeituras
	/// </summary>
	public static class AssinadorXml
	{
		/// <summary>
		/// Assina cada elemento de nome tag com assinatura envelopada (RSA-SHA1, digest SHA-1)
		/// </summary>
		/// <param name="certificado">Certificado com chave privada</param>
		/// <param name="tag">Nome dos elementos assinados</param>
		/// <param name="atributoId">Atributo que identifica o elemento na referência</param>
		/// <param name="tagAssinatura">Elemento que recebe a assinatura; null: o pai do elemento assinado, logo após ele</param>
		/// <param name="documento">Documento assinado</param>
		public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagAssinatura, ref XmlDocument documento)
		{
			XmlElement[] assinados = documento.GetElementsByTagName(tag).Cast<XmlElement>().ToArray();
			for (int i = 0; i < assinados.Length; i++){
				SignedXml assinatura = new SignedXml(documento);
				assinatura.SigningKey = certificado.PrivateKey;
				assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
				Reference referencia = new Reference("#" + assinados[i].GetAttribute(atributoId));
				referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
				referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
				referencia.AddTransform(new XmlDsigC14NTransform());
				assinatura.AddReference(referencia);
				assinatura.KeyInfo = new KeyInfo();
				assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
				assinatura.ComputeSignature();

				XmlNode signature = documento.ImportNode(assinatura.GetXml(), true);
				if (tagAssinatura != null)
					documento.GetElementsByTagName(tagAssinatura)[i].AppendChild(signature);
				else
					assinados[i].ParentNode.InsertAfter(signature, assinados[i]);
			}
		}
	}
}

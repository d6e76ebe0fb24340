using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace nfsecomum
{
	/// <summary>
	/// Validação dos documentos contra os schemas da pasta schemas
	/// </summary>
	public static class ValidadorXml
	{
		/// <summary>
		/// Valida o documento contra o schema; quando inválido, registra as mensagens no log e lança exceção
		/// </summary>
		/// <param name="ns">Namespace do schema</param>
		/// <param name="arquivoXsd">Nome do arquivo do schema na pasta schemas do programa</param>
		/// <param name="documento">Documento validado</param>
		public static void ValidaXML(string ns, string arquivoXsd, XmlDocument documento)
		{
			documento.Schemas = new XmlSchemaSet();
			documento.Schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schemas", arquivoXsd));
			List<string> erros = new List<string>();
			documento.Validate((origem, e) => erros.Add(e.Message));
			if (erros.Count == 0) return;

			foreach (string erro in erros)
				Log.WriteLine("ERRO validação " + arquivoXsd + ": " + erro);
			throw new Exception("XML inválido pelo schema " + arquivoXsd + ": " + string.Join("; ", erros));
		}
	}
}

// Stand-in for the FatturaElettronica package (not served here): reading and writing a FatturaPA XML file.
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using FatturaElettronica.Ordinaria;

namespace FatturaElettronica.Extensions
{
    public static class FatturaBaseExtensions
    {
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FatturaOrdinaria));

        public static void WriteXml(this FatturaOrdinaria fattura, Stream stream)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("p", FatturaOrdinaria.Namespace);
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
                Serializer.Serialize(writer, fattura, ns);
        }

        public static void WriteXml(this FatturaOrdinaria fattura, string filePath)
        {
            using (var stream = File.Create(filePath))
                fattura.WriteXml(stream);
        }

        public static void ReadXml(this FatturaOrdinaria fattura, Stream stream)
        {
            // XmlSerializer skips elements it does not know, so anything in the file outside this
            // model is dropped on reading.
            var letta = (FatturaOrdinaria)Serializer.Deserialize(stream);
            fattura.Versione = letta.Versione;
            fattura.FatturaElettronicaHeader = letta.FatturaElettronicaHeader;
            fattura.FatturaElettronicaBody = letta.FatturaElettronicaBody;
        }

        public static void ReadXml(this FatturaOrdinaria fattura, string filePath)
        {
            using (var stream = File.OpenRead(filePath))
                fattura.ReadXml(stream);
        }
    }
}

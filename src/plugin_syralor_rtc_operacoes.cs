using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace plugins
{
    /// <summary>
    /// Operações públicas do plugin que transmitem ao web service pelo Transmite
    /// </summary>
    public partial class plugin_syralor_rtc
    {
        /// <summary>
        /// Consulta NFS-e por faixa de números
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroConsultarNfse " + VERSAO);
            string repostaOri;
            try
            {
                repostaOri = TransmiteEnvio(ConverteConsultarNfseEnvio(envio), url, certificado, "ConsultarNfseFaixa");
            }
            catch (Exception e)
            {
                resposta = RespostaErro("ConsultarNfseFaixaResposta", "Erro ao consultar NFS-e", e.Message);
                return;
            }

            // tratando resposta da prefeitura para padrão do Beltaro
            resposta = ConverteConsultarNfseFaixaRespostaOrig(repostaOri, envio);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\n" + resposta);
        }

        /// <summary>
        /// Serializa o envio, transmite a operação à prefeitura e retorna o elemento [operacao]Resposta do SOAP
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="operacao"></param>
        /// <returns></returns>
        private string TransmiteEnvio(object envio, string url, X509Certificate2 certificado, string operacao)
        {
            string xmlEnvio;
            var serializer = new XmlSerializer(envio.GetType());
            using (var stringWriter = new MemoryStream())
            {
                serializer.Serialize(stringWriter, envio);
                xmlEnvio = Encoding.UTF8.GetString(stringWriter.ToArray());
            }

            // remove xsi
            xmlEnvio = xmlEnvio.Replace("<?xml version=\"1.0\"?>", "");
            xmlEnvio = xmlEnvio.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", "");
            nfsecomum.Log.WriteLine("ENVIO convertido\n" + xmlEnvio);

            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(Transmite(url, certificado, operacao, xmlEnvio));

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("nfse", "http://www.sped.fazenda.gov.br/nfse");

            var node = doc.SelectSingleNode("//nfse:" + operacao + "Resposta", ns);
            if (node == null)
            {
                throw new Exception("Resposta " + operacao + " não encontrada no SOAP");
            }

            nfsecomum.Log.WriteLine("XML LIMPO:\n" + node.OuterXml);
            return node.OuterXml;
        }

        /// <summary>
        /// Resposta de erro E99 no padrão do Beltaro
        /// </summary>
        /// <param name="raiz"></param>
        /// <param name="mensagem"></param>
        /// <param name="correcao"></param>
        /// <returns></returns>
        private static string RespostaErro(string raiz, string mensagem, string correcao)
        {
            return "<" + raiz + " xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
                   "<Mensagem>" + mensagem + "</Mensagem><Correcao>" + correcao + "</Correcao>" +
                   "</MensagemRetorno></ListaMensagemRetorno></" + raiz + ">";
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SyraLor_xsd_v01_01;

namespace plugins
{
    /// <summary>
    /// Operações públicas do plugin que transmitem ao web service pelo Transmite
    /// </summary>
    public partial class plugin_syralor_rtc
    {
        /// <summary>
        /// Registra uma vez a validação do certificado do servidor
        /// </summary>
        static plugin_syralor_rtc()
        {
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
        }

        /// <summary>
        /// Envio de lote: com gerarNFSe = sim gera a NFS-e do primeiro RPS e salva na pasta lotes, senão envia o lote de DPS
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroEnviarLoteRps " + VERSAO);
            try
            {
                if (!ValidaCampotpRetPisCofins(envio, ref resposta)) return;

                var lote = envio.EnviarLoteRpsEnvio.LoteRps;
                string cpfcnpj = lote.CpfCnpj.Item;
                string numeroLote = lote.NumeroLote;
                string dataRecebimento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                string protocolo = null;
                var doc = new XmlDocument { XmlResolver = null };

                if (Funcoes.FunGenericas.BuscaComplementosConfigurador(cpfcnpj, "gerarNFSe").Trim().ToLower().Equals("sim"))
                {
                    doc.LoadXml(TransmiteEnvio(ConverteGerarNfseEnvio(envio, envio.ComplementoServicos), url, certificado, "GerarNfse"));
                    if (doc.GetElementsByTagName("CompNfse", "*").Count > 0)
                    {
                        // o número da NFS-e é o protocolo, e a NFS-e fica no arquivo que a consulta de lote lê
                        protocolo = doc.GetElementsByTagName("Numero", "*")[0].InnerText;
                        Directory.CreateDirectory("lotes");
                        File.WriteAllText("lotes\\" + cpfcnpj + "." + protocolo, MontaCompNfse(doc.OuterXml, cpfcnpj));
                    }
                }
                else
                {
                    var envioLote = new EnviarLoteDpsEnvio { LoteDps = ConverteEnviarLoteDps(envio, envio.EnviarLoteRpsEnvio, envio.ComplementoServicos) };
                    doc.LoadXml(TransmiteEnvio(envioLote, url, certificado, "EnviarLoteDps"));
                    if (doc.GetElementsByTagName("Protocolo", "*").Count > 0)
                    {
                        protocolo = doc.GetElementsByTagName("Protocolo", "*")[0].InnerText;
                        numeroLote = doc.GetElementsByTagName("NumeroLote", "*")[0].InnerText;
                        dataRecebimento = doc.GetElementsByTagName("DataRecebimento", "*")[0].InnerText;
                    }
                }

                if (protocolo != null)
                {
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + numeroLote + "</NumeroLote>" +
                               "<DataRecebimento>" + dataRecebimento + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></EnviarLoteRpsResposta>";
                }
                else
                {
                    // erros da prefeitura
                    string listaErrosBeltaro = "";
                    foreach (XmlNode nodeErro in doc.GetElementsByTagName("MensagemRetorno", "*"))
                    {
                        listaErrosBeltaro += "<MensagemRetorno>" +
                                            "<Codigo>" + nodeErro.ChildNodes.Item(0).InnerXml + "</Codigo>" +
                                            "<Mensagem>" + nodeErro.ChildNodes.Item(1).InnerXml + "</Mensagem>" +
                                            "<Correcao>" + nodeErro.ChildNodes.Item(2).InnerXml + "</Correcao>" +
                                            "</MensagemRetorno>";
                    }
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaErrosBeltaro + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                resposta = RespostaErro("EnviarLoteRpsResposta", e.Message, "Verificar Log do integrador para identificar erro.");
            }
            nfsecomum.Log.WriteLine("RESPOSTA convertida\n" + resposta);
        }

        /// <summary>
        /// Consulta NFS-e por RPS
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroConsultarNfseRps " + VERSAO);
            string repostaOri;
            try
            {
                repostaOri = TransmiteEnvio(ConverteConsultarNfseRpsEnvio(envio), url, certificado, "ConsultarNfseRps");
            }
            catch (Exception e)
            {
                resposta = RespostaErro("ConsultarNfseRpsResposta", "Erro ao consultar NFS-e por RPS", e.Message);
                return;
            }

            resposta = ConverteConsultarNfseRpsRespostaOrig(repostaOri, envio);
            nfsecomum.Log.WriteLine("RESPOSTA convertida\n" + resposta);
        }

        /// <summary>
        /// Cancelamento de NFS-e: a resposta da prefeitura volta como veio
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroCancelarNfse " + VERSAO);
            try
            {
                resposta = TransmiteEnvio(ConverteCancelarNfseEnvio(envio), url, certificado, "CancelarNfse");
            }
            catch (Exception e)
            {
                resposta = RespostaErro("CancelarNfseResposta", "Erro ao cancelar NFS-e", e.Message);
            }
        }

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
            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, envio);
                xmlEnvio = Encoding.UTF8.GetString(memoryStream.ToArray());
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
        /// Monta um CompNfse no padrão do Beltaro para cada NFS-e da resposta da prefeitura
        /// </summary>
        /// <param name="respPrefeitura"></param>
        /// <param name="cnpj"></param>
        /// <returns></returns>
        private string MontaListaCompNfse(string respPrefeitura, string cnpj)
        {
            var xmlNfse = new XmlDocument { XmlResolver = null };
            xmlNfse.LoadXml(respPrefeitura);

            string lista = "";
            foreach (XmlNode compNfse in xmlNfse.GetElementsByTagName("CompNfse", "*"))
            {
                lista += MontaCompNfse(compNfse.OuterXml, cnpj);
            }
            return lista;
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

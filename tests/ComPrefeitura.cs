/*
 * Base class for tests that run the plugin against a fresh Prefeitura stub. In xUnit each test
 * gets its own instance, so the constructor and Dispose run once per test. The constructor finds a
 * free loopback port, starts the stub there, and keeps the matching url for the plugin calls.
 * Helpers read sample envios with XmlSerializer, build prestador and query envios for CNPJ, send
 * lots and parse the answers for assertions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace tests
{
    /// <summary>
    /// Cada teste recebe o plugin, como o integrador o cria, e um substituto da prefeitura novo numa porta livre
    /// </summary>
    public abstract class ComPrefeitura : IDisposable
    {
        protected const string CNPJ = "11222333000181";
        protected readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_syralor_rtc();
        protected readonly prefeitura.Prefeitura prefeitura;
        protected readonly string url;

        protected ComPrefeitura()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped right away, so the
            // stub's HttpListener can bind to that port.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();

            prefeitura = new prefeitura.Prefeitura(porta);
            prefeitura.Inicia();
            url = "http://127.0.0.1:" + porta + "/";
            // File.Delete does nothing when the file is missing. Removing complementos.txt makes
            // BuscaComplementosConfigurador return "" for every key, so formataNumero is off. It
            // also removes any lotes file for this CNPJ that an earlier test left in the working
            // folder.
            File.Delete("complementos.txt");
            File.Delete("lotes\\" + CNPJ + ".1");
        }

        public void Dispose()
        {
            prefeitura.Para();
        }

        /// <summary>
        /// Envio de exemplo/envios, lido como o exemplo lê
        /// </summary>
        protected static T Le<T>(string arquivo)
        {
            // The path is relative to the working folder, so the envios folder must sit beside the
            // test run.
            using (var leitor = File.OpenRead(Path.Combine("envios", arquivo)))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        protected static nfsetipos.BeltaroEnviarLoteRpsEnvio Lote()
        {
            return Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
        }

        /// <summary>
        /// Envia o lote e devolve a resposta
        /// </summary>
        protected XmlDocument Envia(nfsetipos.BeltaroEnviarLoteRpsEnvio lote)
        {
            string resposta = null;
            plugin.BeltaroEnviarLoteRps(lote, url, null, ref resposta);
            return Xml(resposta);
        }

        protected static nfsetipos.tcIdentificacaoPrestador Prestador()
        {
            return new nfsetipos.tcIdentificacaoPrestador
            {
                CpfCnpj = new nfsetipos.tcCpfCnpj { Item = CNPJ, ItemElementName = nfsetipos.ItemChoiceType.cnpj },
                InscricaoMunicipal = "123456"
            };
        }

        protected static nfsetipos.BeltaroConsultarLoteRpsEnvio ConsultaLote(string protocolo)
        {
            return new nfsetipos.BeltaroConsultarLoteRpsEnvio
            {
                Ambiente = "p",
                Credenciais = new nfsetipos.tcCredenciais(),
                ConsultarLoteRpsEnvio = new nfsetipos.ConsultarLoteRpsEnvio { Prestador = Prestador(), Protocolo = protocolo }
            };
        }

        protected static nfsetipos.BeltaroConsultarNfseEnvio ConsultaFaixa(string inicial, string final)
        {
            return new nfsetipos.BeltaroConsultarNfseEnvio
            {
                ConsultarNfseFaixaEnvio = new nfsetipos.ConsultarNfseFaixaEnvio
                {
                    Prestador = Prestador(),
                    Faixa = new nfsetipos.ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = inicial, NumeroNfseFinal = final }
                }
            };
        }

        protected static XmlDocument Xml(string texto)
        {
            var doc = new XmlDocument();
            doc.LoadXml(texto);
            return doc;
        }

        protected static string Texto(XmlDocument doc, string nome, int indice = 0)
        {
            // Matches the local name in any namespace and takes the indice-th match. A missing
            // element gives a null node from XmlNodeList, so the test fails with a
            // NullReferenceException rather than an assertion.
            return doc.GetElementsByTagName(nome, "*")[indice].InnerText;
        }
    }
}

// Exemplo que faz a parte do integrador: cria o plugin, lê o envio do arquivo e chama a operação.
// Uso: exemplo <Operacao> [envio.xml] [url]
using System;
using System.IO;
using System.Xml.Serialization;

namespace exemplo
{
    public static class Exemplo
    {
        public static void Main(string[] args)
        {
            // The plugin is used only through the nfsecomum.IPluginSolucao interface, so every
            // case below calls members reachable through it.
            nfsecomum.IPluginSolucao plugin = new plugins.plugin_syralor_rtc();
            // An optional third argument is the endpoint handed to each transmitting operation;
            // with two or fewer arguments null is passed instead.
            string url = args.Length > 2 ? args[2] : null;
            // Every operation returns its text through resposta by reference; homologacao is
            // filled only by RetornaURLs.
            string resposta = null, homologacao = null;

            // args[0] selects the operation; for the Envio cases args[1] is the path of the XML
            // file that Le reads.
            switch (args[0])
            {
                case "Versao":
                    plugin.Versao(ref resposta);
                    break;
                case "RetornaURLs":
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    resposta = "produção: " + resposta + "\nhomologação: " + homologacao;
                    break;
                case "EnviarLoteRps":
                    // The null after url goes to the certificado parameter.
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
                default:
                    Console.WriteLine("Operação desconhecida: " + args[0]);
                    // Returns without the final print, since no operation ran and resposta is
                    // still null.
                    return;
            }
            Console.WriteLine(resposta);
        }

        /// <summary>
        /// Lê o envio do XML do ERP, como o integrador faz
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            // Le deserializes the whole file into T with an XmlSerializer built for typeof(T); the
            // using block closes the file even when Deserialize throws.
            using (var leitor = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}

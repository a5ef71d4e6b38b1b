/*
 * Checks the plugin operations that do not transmit, calling them through nfsecomum.IPluginSolucao
 * as an integrator would. The assembly attribute turns off parallel runs for every test class,
 * because tests write complementos.txt in the working directory and would clash.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Operações do plugin que não transmitem, chamadas pela interface como o integrador faz
    /// </summary>
    public class PluginTestes
    {
        /// <summary>
        /// Typed as the interface so that each call goes through the same contract the integrator
        /// uses.
        /// </summary>
        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_syralor_rtc();

        [Fact]
        public void Versao_RetornaVersaoDoPlugin()
        {
            string versao = null;
            plugin.Versao(ref versao);
            Assert.Equal("2", versao);
        }

        [Fact]
        public void RetornaURLs_RetornaProducaoEHomologacao()
        {
            string producao = null, homologacao = null;
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.StartsWith("https://", producao);
            Assert.EndsWith("/homologacao/nfse.asmx", homologacao);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_RespondeNaoImplementado()
        {
            string resposta = null;
            // The URL points at port 1 on the local host, and the E99 "not implemented" response
            // is still expected.
            plugin.BeltaroEnviarLoteRpsSincrono(new nfsetipos.BeltaroEnviarLoteRpsEnvio(), "http://127.0.0.1:1/", null, 1, 0, ref resposta);
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(resposta);
            Assert.Equal("E99", doc.GetElementsByTagName("Codigo")[0].InnerText);
            Assert.Contains("EnviarLoteRpsSincrono não implementada", doc.GetElementsByTagName("Mensagem")[0].InnerText);
        }
    }
}

/*
 * Checks that the plugin turns the stub's error replies into its own responses, with the code,
 * message and correction the stub sent.
 */
using Xunit;

namespace tests
{
    /// <summary>
    /// Caminhos de erro do plugin com as mensagens do web service
    /// </summary>
    public class ErrosPrefeituraTestes : ComPrefeitura
    {
        /// <summary>
        /// No lot is sent in this test, so the stub's lotes dictionary is empty and protocol 99
        /// misses. The stub answers E20, and the plugin must report that answer as Situacao 3.
        /// </summary>
        [Fact]
        public void ConsultarLoteRps_ProtocoloDesconhecido_RespondeSituacao3ComMensagemDaPrefeitura()
        {
            string resposta = null;
            plugin.BeltaroConsultarLoteRps(ConsultaLote("99"), url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("ConsultarLoteRpsResposta", doc.DocumentElement.LocalName);
            Assert.Equal("3", Texto(doc, "Situacao"));
            Assert.Equal("E20", Texto(doc, "Codigo"));
            Assert.Equal("Protocolo 99 não encontrado para o prestador", Texto(doc, "Mensagem"));
        }

        /// <summary>
        /// The stub has issued no notes, so the range 7 to 7 finds nothing and the stub answers
        /// E30.
        /// </summary>
        [Fact]
        public void ConsultarNfse_NumeroNuncaEmitido_RespondeMensagemDaPrefeitura()
        {
            string resposta = null;
            plugin.BeltaroConsultarNfse(ConsultaFaixa("7", "7"), url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("ConsultarNfseFaixaResposta", doc.DocumentElement.LocalName);
            Assert.Equal("E30", Texto(doc, "Codigo"));
            Assert.Equal("Nenhuma NFS-e encontrada para a consulta", Texto(doc, "Mensagem"));
            Assert.Equal("Verifique o prestador e os números informados.", Texto(doc, "Correcao"));
        }
    }
}

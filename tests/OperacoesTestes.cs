/*
 * Runs plugin operations end to end against the prefeitura object from ComPrefeitura, one
 * operation per test. Each test first sends a lote with Envia, then calls one Beltaro query or
 * cancel method. The request for that call is read from an XML file with Le. The plugin fills the
 * null response string passed by ref with XML, which Xml parses and Texto reads by element name.
 * State set by the send, such as the notes held by prefeitura, is what the later query or cancel
 * acts on.
 */
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// Uma operação do plugin por teste, do envio à resposta, contra o substituto da prefeitura
    /// </summary>
    public class OperacoesTestes : ComPrefeitura
    {
        [Fact]
        public void EnviarLoteRps_LoteDeDoisRps_DaProtocoloEConsultaDoLoteTrazAsDuasNfse()
        {
            // Lote() holds two RPS, and sending it yields protocol 1 and lote number 1.
            var envio = Envia(Lote());
            Assert.Equal("1", Texto(envio, "Protocolo"));
            Assert.Equal("1", Texto(envio, "NumeroLote"));

            string resposta = null;
            plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml"), url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("4", Texto(doc, "Situacao"));
            Assert.Equal(2, doc.GetElementsByTagName("CompNfse").Count);
            // Each CompNfse carries two Numero elements with the same value, in document order, so
            // indexes 0 and 1 belong to note 1 and indexes 2 and 3 to note 2.
            Assert.Equal("1", Texto(doc, "Numero", 0));
            Assert.Equal("1", Texto(doc, "Numero", 1));
            Assert.Equal("2", Texto(doc, "Numero", 2));
            Assert.Equal("2", Texto(doc, "Numero", 3));
        }

        [Fact]
        public void EnviarLoteRps_GerarNfse_ProtocoloEhONumeroEConsultaDoLoteLeOArquivo()
        {
            // This complementos.txt line turns on gerarNFSe for CNPJ, and with it the prefeitura
            // records a single note for the lote.
            File.WriteAllText("complementos.txt", CNPJ + ";gerarNFSe;sim\n");

            var envio = Envia(Lote());
            Assert.Equal("1", Texto(envio, "Protocolo"));
            Assert.Single(prefeitura.Notas);

            // sem a prefeitura, a consulta só pode vir do arquivo salvo no envio
            prefeitura.Para();
            string resposta = null;
            plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml"), url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("4", Texto(doc, "Situacao"));
            Assert.Equal("1", Texto(doc, "Numero"));
            // The verification code must match the one the prefeitura issued, which shows that the
            // stored send result is what is returned.
            Assert.Equal(Texto(Xml(prefeitura.Notas[0].CompNfse), "CodigoVerificacao"), Texto(doc, "CodigoVerificacao"));
        }

        [Fact]
        public void ConsultarNfse_FaixaEmitida_TrazCadaNfseDaFaixa()
        {
            Envia(Lote());

            string resposta = null;
            plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse.xml"), url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("ConsultarNfseFaixaResposta", doc.DocumentElement.LocalName);
            Assert.Equal(2, doc.GetElementsByTagName("CompNfse").Count);
            // Index 2 is the first Numero of the second CompNfse, so the second note in the range
            // carries number 2.
            Assert.Equal("2", Texto(doc, "Numero", 2));
        }

        [Fact]
        public void ConsultarNfseRps_RpsEmitido_TrazSuaNfse()
        {
            Envia(Lote());
            var consulta = Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml");
            // Overriding Numero to "2" selects the second RPS of the lote, and its note is
            // expected with number 2 and series 1.
            consulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "2";

            string resposta = null;
            plugin.BeltaroConsultarNfseRps(consulta, url, null, ref resposta);

            var doc = Xml(resposta);
            Assert.Equal("ConsultarNfseRpsResposta", doc.DocumentElement.LocalName);
            Assert.Equal("2", Texto(doc, "Numero", 0));
            Assert.Equal("2", Texto(doc, "Numero", 1));
            Assert.Equal("1", Texto(doc, "Serie"));
        }

        [Fact]
        public void CancelarNfse_CancelaUmaVezEDepoisRecebeOErroDaPrefeitura()
        {
            Envia(Lote());
            var pedido = Le<nfsetipos.BeltaroCancelarNfseEnvio>("CancelarNfse.xml");

            string resposta = null;
            plugin.BeltaroCancelarNfse(pedido, url, null, ref resposta);
            var doc = Xml(resposta);
            Assert.Equal("CancelarNfseResposta", doc.DocumentElement.LocalName);
            Assert.Equal("1", Texto(doc, "Numero"));
            Assert.True(prefeitura.Notas[0].Cancelada);

            // The same request is sent again for a note that is already cancelled, and the
            // prefeitura's E41 error reaches the caller in the response.
            plugin.BeltaroCancelarNfse(pedido, url, null, ref resposta);
            Assert.Equal("E41", Texto(Xml(resposta), "Codigo"));
        }
    }
}

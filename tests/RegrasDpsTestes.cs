/*
 * Checks how the plugin turns an RPS into a DPS. Each test edits a lote, sends it with Envia, then
 * reads fields from the first DPS recorded by prefeitura. Options for each CNPJ are set by writing
 * complementos.txt before the send. A null expectation means the element must be absent from the
 * DPS.
 */
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// Regras da conversão do RPS em DPS, lidas da DPS que a prefeitura recebeu
    /// </summary>
    public class RegrasDpsTestes : ComPrefeitura
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test edits its own lote.
        /// </summary>
        private readonly nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Lote();

        /// <summary>
        /// First RPS of the lote; tests change it before sending.
        /// </summary>
        private nfsetipos.tcInfDeclaracaoPrestacaoServico Rps
        {
            get { return lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico; }
        }

        /// <summary>
        /// Campo da primeira DPS recebida, ou null quando não foi enviado
        /// </summary>
        private string Dps(string nome)
        {
            // Namespace "*" matches the element name in any namespace.
            var lista = Xml(prefeitura.Notas[0].Dps).GetElementsByTagName(nome, "*");
            return lista.Count > 0 ? lista[0].InnerText : null;
        }

        [Fact]
        public void TpRetPisCofinsVazio_RespondeE99SemTransmitir()
        {
            // An empty tpRetPisCofins is rejected with E99 naming the field in brackets, and
            // nothing reaches the prefeitura.
            Rps.Servico.tpRetPisCofins = "";

            var resposta = Envia(lote);
            Assert.Equal("E99", Texto(resposta, "Codigo"));
            Assert.Contains("[ tpRetPisCofins ]", Texto(resposta, "Mensagem"));
            Assert.Empty(prefeitura.Notas);
        }

        [Theory]
        [InlineData("0", null, "6.50", "30.00", "0.65", "3.00")]
        [InlineData("1", "46.50", "0.00", "0.00", "0.00", "0.00")]
        [InlineData("5", "6.50", null, "30.00", null, "3.00")]
        [InlineData("8", "10.00", "6.50", "30.00", "0.65", "3.00")]
        public void RetencaoPorTpRetPisCofins(string tpRet, string vRetCSLL, string vPis, string vCofins, string pAliqPis, string pAliqCofins)
        {
            // With CST 03, tpRet "1" gives vRetCSLL 46.50 and zero PIS/COFINS, "5" leaves out vPis
            // and pAliqPis, and "0" leaves out vRetCSLL.
            Rps.Servico.tpRetPisCofins = tpRet;
            lote.ComplementoServicos[0].Servico.Valores.CSTPisCofins = "03";
            Envia(lote);

            Assert.Equal(tpRet, Dps("tpRetPisCofins"));
            Assert.Equal("03", Dps("CST"));
            Assert.Equal(vRetCSLL, Dps("vRetCSLL"));
            Assert.Equal(vPis, Dps("vPis"));
            Assert.Equal(vCofins, Dps("vCofins"));
            Assert.Equal(pAliqPis, Dps("pAliqPis"));
            Assert.Equal(pAliqCofins, Dps("pAliqCofins"));
        }

        [Theory]
        [InlineData(2, 0, "", "1", null, "0")]
        [InlineData(1, 5, "", "2", null, "0")]
        [InlineData(1, 1, "2", "3", "2", "3")]
        [InlineData(1, 3, "", "3", "1", "6")]
        public void SimplesNacionalERegimeEspecial(int optante, int regime, string regApTribSN, string opSimpNac, string regApTribSNEsperado, string regEspTrib)
        {
            // The regApTribSN complement is kept only in some cases: optante 1 with regime 1 and
            // "2" gives opSimpNac 3, regApTribSN 2 and regEspTrib 3. Optante 2 gives opSimpNac 1
            // and regEspTrib 0.
            File.WriteAllText("complementos.txt", CNPJ + ";regApTribSN;" + regApTribSN + "\n");
            Rps.OptanteSimplesNacional = optante;
            Rps.RegimeEspecialTributacao = regime;
            Envia(lote);

            Assert.Equal(opSimpNac, Dps("opSimpNac"));
            Assert.Equal(regApTribSNEsperado, Dps("regApTribSN"));
            Assert.Equal(regEspTrib, Dps("regEspTrib"));
        }

        [Theory]
        [InlineData(1, 2, 0, "1", "1", null, null)]
        [InlineData(3, 1, 3, "4", "2", "5.00", null)]
        [InlineData(4, 1, 0, "3", "2", null, null)]
        [InlineData(7, 2, 0, "1", "1", null, "2")]
        public void ExigibilidadeEIssRetido(int exigibilidade, int issRetido, int regime, string tribISSQN, string tpRetISSQN, string pAliq, string tpSusp)
        {
            // Example rows: exigibilidade 3 with regime 3 gives tribISSQN 4 and pAliq 5.00, while
            // exigibilidade 7 gives tribISSQN 1 and tpSusp 2.
            Rps.Servico.ExigibilidadeISS = exigibilidade;
            Rps.Servico.IssRetido = issRetido;
            Rps.RegimeEspecialTributacao = regime;
            Envia(lote);

            Assert.Equal(tribISSQN, Dps("tribISSQN"));
            Assert.Equal(tpRetISSQN, Dps("tpRetISSQN"));
            Assert.Equal(pAliq, Dps("pAliq"));
            Assert.Equal(tpSusp, Dps("tpSusp"));
            // tpImunidade is expected as 0 only when tpSusp is present.
            Assert.Equal(tpSusp == null ? null : "0", Dps("tpImunidade"));
        }

        [Theory]
        [InlineData("p", "1", "1", "3550308", "001", null)]
        [InlineData("h", "2", "8", "5002704", "7", "3.00")]
        public void HomologacaoEProducao(string ambiente, string tpAmb, string serie, string cLocPrestacao, string cTribMun, string pAliq)
        {
            // Ambiente "h" gives tpAmb 2, series 8, location 5002704, cTribMun 7 and pAliq 3.00,
            // and "p" gives tpAmb 1 and series 1.
            lote.Ambiente = ambiente;
            Envia(lote);

            Assert.Equal(tpAmb, Dps("tpAmb"));
            Assert.Equal(serie, Dps("serie"));
            Assert.Equal(cLocPrestacao, Dps("cLocEmi"));
            Assert.Equal(cLocPrestacao, Dps("cLocPrestacao"));
            Assert.Equal(cTribMun, Dps("cTribMun"));
            Assert.Equal(pAliq, Dps("pAliq"));
        }

        [Theory]
        [InlineData("nao")]
        [InlineData("sim")]
        public void PrestadorPorCpf_IdDaDpsComTipoCpfEDocumentoCom14DigitosEDhEmiComFuso(string gerarNFSe)
        {
            // The CPF prestador is tested with gerarNFSe both off and on.
            File.WriteAllText("complementos.txt", "12345678909;gerarNFSe;" + gerarNFSe + "\n");
            lote.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "12345678909";
            Rps.Prestador.CpfCnpj.Item = "12345678909";
            Envia(lote);

            var infDps = Xml(prefeitura.Notas[0].Dps).GetElementsByTagName("infDPS", "*")[0];
            // The Id joins "DPS", location 3550308, "1", the CPF left-padded with zeros to 14
            // digits, series 00001 and number padded to 15 digits.
            Assert.Equal("DPS3550308" + "1" + "00012345678909" + "00001" + "000000000000001", infDps.Attributes["Id"].Value);
            // dhEmi must end with a UTC offset.
            Assert.Matches(@"^2026-12-14T10:01:00[+-]\d\d:\d\d$", Dps("dhEmi"));
        }

        [Fact]
        public void TomadorSemContato_EmiteSemFoneEEmail()
        {
            // With no Contato, both notes are still issued, and the DPS has no email element.
            Rps.Tomador.Contato = null;

            Assert.Equal("1", Texto(Envia(lote), "Protocolo"));
            Assert.Equal(2, prefeitura.Notas.Count);
            Assert.Null(Dps("email"));
        }

        [Theory]
        [InlineData("tomador", "Tomador é obrigatório no DPS")]
        [InlineData("nbs", "Código NBS (cNBS) é obrigatório")]
        [InlineData("ibscbs", "Informações de IBS/CBS são obrigatórias no RTC.")]
        public void CampoObrigatorioAusente_RespondeE99SemEmitir(string campo, string mensagem)
        {
            // Each case removes one required part. The reply keeps the EnviarLoteRpsResposta root
            // with E99 and the exact message, and nothing is issued.
            if (campo == "tomador") Rps.Tomador = null;
            if (campo == "nbs") Rps.Servico.CodigoNbs = null;
            if (campo == "ibscbs") Rps.IBSCBS = null;

            var resposta = Envia(lote);
            Assert.Equal("EnviarLoteRpsResposta", resposta.DocumentElement.LocalName);
            Assert.Equal("E99", Texto(resposta, "Codigo"));
            Assert.Equal(mensagem, Texto(resposta, "Mensagem"));
            Assert.Empty(prefeitura.Notas);
        }

        [Fact]
        public void GerarNfse_DpsJaEmitida_RespondeOErroDaPrefeitura()
        {
            File.WriteAllText("complementos.txt", CNPJ + ";gerarNFSe;sim\n");
            Envia(lote);

            // Sending the same lote again with gerarNFSe on returns the prefeitura's E10, and the
            // prefeitura still holds one note.
            var resposta = Envia(lote);
            Assert.Equal("EnviarLoteRpsResposta", resposta.DocumentElement.LocalName);
            Assert.Equal("E10", Texto(resposta, "Codigo"));
            Assert.Single(prefeitura.Notas);
        }
    }
}

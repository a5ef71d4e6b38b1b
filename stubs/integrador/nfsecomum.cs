// Substituto da biblioteca nfsecomum do integrador, que carrega e serve o plugin:
// a interface do plugin, o log e as rotinas comuns, só com o que o plugin e o exemplo chamam.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace nfsecomum
{
    /// <summary>
    /// Métodos públicos que o integrador chama no plugin
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        private static readonly object trava = new object();

        /// <summary>
        /// Acrescenta uma linha datada ao integrador.log da pasta de trabalho
        /// </summary>
        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText("integrador.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto + Environment.NewLine);
            }
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// Resposta ABRASF de operação não implementada no padrão
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                   "<Codigo>E99</Codigo>" +
                   "<Mensagem>Operação " + operacao + " não implementada neste padrão</Mensagem>" +
                   "<Correcao>Utilize outra operação disponível neste padrão.</Correcao>" +
                   "</MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}

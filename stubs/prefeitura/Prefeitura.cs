// Substituto do web service municipal de NFS-e (padrão nacional), que não se tem aqui:
// atende por HttpListener o SOAP que o Transmite do plugin envia, guarda em memória as NFS-e emitidas
// e responde a partir do que recebeu. Uso: prefeitura [porta] (padrão 8080).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace prefeitura
{
    /// <summary>
    /// NFS-e emitida, com a DPS como foi recebida
    /// </summary>
    public class NfseEmitida
    {
        public int Numero;
        public string Prestador;
        public string Chave;
        public string Dps;
        public string CompNfse;
        public bool Cancelada;
    }

    public class Prefeitura
    {
        private const string NS = "http://www.sped.fazenda.gov.br/nfse";
        private readonly HttpListener listener = new HttpListener();
        private readonly Random aleatorio = new Random();
        private readonly Dictionary<string, string> lotes = new Dictionary<string, string>();
        private int lotesRecebidos;

        /// <summary>
        /// NFS-e emitidas nesta execução, na ordem dos números
        /// </summary>
        public readonly List<NfseEmitida> Notas = new List<NfseEmitida>();

        public Prefeitura(int porta)
        {
            // Listens over plain HTTP on loopback and never asks for a client certificate, whereas
            // a real NFS-e web service is reached over HTTPS and identifies the provider by its
            // certificate.
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8080;
            new Prefeitura(porta).Inicia();
            Console.WriteLine("Prefeitura (substituto) ouvindo em http://127.0.0.1:" + porta + "/ - Ctrl+C encerra");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch { return; }

                string corpo;
                using (var leitor = new StreamReader(contexto.Request.InputStream))
                    corpo = leitor.ReadToEnd();

                string resposta;
                try
                {
                    resposta = Responde(corpo);
                }
                catch (Exception e)
                {
                    contexto.Response.StatusCode = 500;
                    resposta = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + System.Security.SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
                }

                byte[] dados = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + resposta + "</soap:Body></soap:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(dados, 0, dados.Length);
                contexto.Response.Close();
            }
        }

        /// <summary>
        /// Lê a operação (primeiro elemento do Body) e o envio (primeiro elemento de nfseDadosMsg) e monta a resposta
        /// </summary>
        private string Responde(string soap)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(soap);
            var operacao = (XmlElement)Elemento(doc.DocumentElement, "Body").FirstChild;
            var envio = (XmlElement)Elemento(operacao, "nfseDadosMsg").FirstChild;

            string conteudo;
            lock (Notas)
            {
                switch (operacao.LocalName)
                {
                    case "EnviarLoteDps": conteudo = EnviarLoteDps(envio); break;
                    case "ConsultarLoteDps": conteudo = ConsultarLoteDps(envio); break;
                    case "GerarNfse": conteudo = GerarNfse(Elemento(envio, "DPS")); break;
                    case "ConsultarNfseRps": conteudo = ConsultarNfseRps(envio); break;
                    case "ConsultarNfseFaixa": conteudo = ConsultarNfseFaixa(envio); break;
                    case "CancelarNfse": conteudo = CancelarNfse(envio); break;
                    default: throw new Exception("Operação desconhecida: " + operacao.LocalName);
                }
            }
            return "<" + operacao.LocalName + "Resposta xmlns=\"" + NS + "\">" + conteudo + "</" + operacao.LocalName + "Resposta>";
        }

        private string EnviarLoteDps(XmlElement envio)
        {
            var listaDps = new List<XmlElement>();
            var chaves = new List<string>();
            string erros = "";
            foreach (XmlElement dps in envio.GetElementsByTagName("DPS", "*"))
            {
                string chave = Chave(dps);
                if (chaves.Contains(chave) || Notas.Exists(n => n.Chave == chave))
                    erros += DpsJaEmitida(dps);
                chaves.Add(chave);
                listaDps.Add(dps);
            }

            // o lote é processado inteiro, ou fica só com os erros
            string conteudo = "";
            if (erros != "")
                conteudo = ListaMensagemRetorno(erros);
            else
                foreach (var dps in listaDps)
                    conteudo += Emite(dps).CompNfse;

            string protocolo = (++lotesRecebidos).ToString();
            lotes[Documento(Elemento(envio, "Prestador")) + "|" + protocolo] = erros != "" ? conteudo : "<ListaNfse>" + conteudo + "</ListaNfse>";
            return "<NumeroLote>" + protocolo + "</NumeroLote><DataRecebimento>" + Agora() + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo>";
        }

        private string ConsultarLoteDps(XmlElement envio)
        {
            string protocolo = Texto(envio, "Protocolo"), lote;
            if (lotes.TryGetValue(Documento(Elemento(envio, "Prestador")) + "|" + protocolo, out lote))
                return lote;
            return ListaMensagemRetorno(MensagemRetorno("E20", "Protocolo " + protocolo + " não encontrado para o prestador", "Informe o protocolo recebido no envio do lote."));
        }

        private string GerarNfse(XmlElement dps)
        {
            string chave = Chave(dps);
            if (Notas.Exists(n => n.Chave == chave))
                return ListaMensagemRetorno(DpsJaEmitida(dps));
            return "<ListaNfse>" + Emite(dps).CompNfse + "</ListaNfse>";
        }

        private string ConsultarNfseRps(XmlElement envio)
        {
            var rps = Elemento(envio, "IdentificacaoRps");
            string chave = Documento(Elemento(envio, "Prestador")) + "|" + Texto(rps, "Serie") + "|" + Texto(rps, "Numero");
            var nota = Notas.Find(n => n.Chave == chave);
            return nota != null ? nota.CompNfse : NenhumaNfse();
        }

        private string ConsultarNfseFaixa(XmlElement envio)
        {
            string prestador = Documento(Elemento(envio, "Prestador"));
            long inicial, final;
            long.TryParse(Texto(envio, "NumeroNfseInicial"), out inicial);
            if (!long.TryParse(Texto(envio, "NumeroNfseFinal"), out final)) final = inicial;

            string lista = "";
            foreach (var nota in Notas.FindAll(n => n.Prestador == prestador && n.Numero >= inicial && n.Numero <= final))
                lista += nota.CompNfse;
            return lista != "" ? "<ListaNfse>" + lista + "</ListaNfse>" : NenhumaNfse();
        }

        private string CancelarNfse(XmlElement envio)
        {
            string prestador = Documento(Elemento(envio, "IdentificacaoNfse"));
            string numero = Texto(envio, "Numero");
            var nota = Notas.Find(n => n.Prestador == prestador && n.Numero.ToString() == numero);
            if (nota == null)
                return ListaMensagemRetorno(MensagemRetorno("E40", "NFS-e " + numero + " não encontrada para o prestador", "Informe o número de uma NFS-e emitida."));
            if (nota.Cancelada)
                return ListaMensagemRetorno(MensagemRetorno("E41", "NFS-e " + numero + " já está cancelada", "Não é preciso cancelar de novo."));

            nota.Cancelada = true;
            return "<RetCancelamento><NfseCancelamento><Confirmacao><Numero>" + numero + "</Numero><DataHora>" + Agora() +
                   "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
        }

        /// <summary>
        /// Emite a NFS-e da DPS com o próximo número
        /// </summary>
        private NfseEmitida Emite(XmlElement dps)
        {
            // Issues the note without checking the DPS signature or validating the DPS against the
            // schema, both of which a real NFS-e service does before issuing.
            string opSimpNac = Texto(dps, "opSimpNac");
            var nota = new NfseEmitida
            {
                Numero = Notas.Count + 1,
                Prestador = Documento(Elemento(dps, "prest")),
                Chave = Chave(dps),
                Dps = dps.OuterXml
            };
            nota.CompNfse = "<CompNfse><Nfse><InfNfse><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>" + aleatorio.Next(0x10000000, int.MaxValue).ToString("X8") +
                            "</CodigoVerificacao><DataEmissao>" + Agora() + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" +
                            Texto(dps, "nDPS") + "</Numero><Serie>" + Texto(dps, "serie") + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + Texto(dps, "dhEmi") +
                            "</DataEmissao></Rps><Competencia>" + Texto(dps, "dCompet") + "</Competencia><OptanteSimplesNacional>" + (opSimpNac == "2" || opSimpNac == "3" ? "1" : "0") +
                            "</OptanteSimplesNacional></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
            Notas.Add(nota);
            return nota;
        }

        private string DpsJaEmitida(XmlElement dps)
        {
            return MensagemRetorno("E10", "DPS " + Texto(dps, "nDPS") + " da série " + Texto(dps, "serie") + " já emitida para o prestador", "Informe outro número de DPS.");
        }

        private static string NenhumaNfse()
        {
            return ListaMensagemRetorno(MensagemRetorno("E30", "Nenhuma NFS-e encontrada para a consulta", "Verifique o prestador e os números informados."));
        }

        private static string MensagemRetorno(string codigo, string mensagem, string correcao)
        {
            return "<MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + mensagem + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno>";
        }

        private static string ListaMensagemRetorno(string mensagens)
        {
            return "<ListaMensagemRetorno>" + mensagens + "</ListaMensagemRetorno>";
        }

        /// <summary>
        /// Prestador, série e número da DPS
        /// </summary>
        private static string Chave(XmlElement dps)
        {
            return Documento(Elemento(dps, "prest")) + "|" + Texto(dps, "serie") + "|" + Texto(dps, "nDPS");
        }

        /// <summary>
        /// CNPJ ou CPF dentro do elemento, nos nomes da DPS ou dos pedidos
        /// </summary>
        private static string Documento(XmlElement elemento)
        {
            return Texto(elemento, "CNPJ") ?? Texto(elemento, "CPF") ?? Texto(elemento, "Cnpj") ?? Texto(elemento, "Cpf");
        }

        private static XmlElement Elemento(XmlElement pai, string nome)
        {
            return pai == null ? null : (XmlElement)pai.GetElementsByTagName(nome, "*")[0];
        }

        private static string Texto(XmlElement pai, string nome)
        {
            var elemento = Elemento(pai, nome);
            return elemento == null ? null : elemento.InnerText;
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}

/*
 * Converts requests and responses between the host's ABRASF-style objects and XML (the nfsetipos
 * types and the abrasf namespace) and the national NFS-e schema types in SyraLor_xsd_v01_01, and
 * sends the converted XML as SOAP. The lot query entry point runs in one of two modes. It either
 * answers from a saved local file, falling back to a range query, or it serializes a
 * ConsultarLoteDps request, sends it through Transmite, cuts the result element out of the SOAP
 * envelope and wraps it back into a ConsultarLoteRpsResposta. The Converte and Mapear methods
 * build TCDPS declarations field by field (prestador, tomador, service, ISS, federal taxes,
 * PIS/COFINS, totals and IBS/CBS). An Ambiente value of "p" selects production data, and any other
 * value swaps in the homologation constants. Settings for each prestador come from
 * Funcoes.FunGenericas.BuscaComplementosConfigurador, keyed by the CPF/CNPJ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SyraLor_xsd_v01_01;
using System.Xml.Serialization;
using nfse_plugin_syralor_rtc;

namespace plugins
{
    public partial class plugin_syralor_rtc : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// VERSAONOVA is the value Versao hands back to the host, while VERSAO only appears in log
        /// lines. Changing one does not affect the other.
        /// </summary>
        private const string VERSAONOVA = "2";
        private const string VERSAO = "v2 03/06/2026 ";
        
        /// <summary>
        /// Whenever Ambiente is not "p", ConverteEnviarLoteDps uses these three constants instead
        /// of the RPS data. LOCAL_HOMOLOG replaces cLocEmi, the municipality part of the DPS Id and
        /// locPrest. SERIE_HOMOLOG replaces serie and the series part of the Id.
        /// COD_TRIB_MUN_HOMOLOG replaces cTribMun.
        /// </summary>
        private const string LOCAL_HOMOLOG = "5002704";
        private const string SERIE_HOMOLOG = "8";
        private const string COD_TRIB_MUN_HOMOLOG = "7";
        /// <summary>
        /// Written to verAplic of every DPS built in the lot path. ConverteGerarNfseEnvio writes
        /// its own literal "1.0" instead.
        /// </summary>
        private const string VER_APLIC = "1.0.0";
        /// <summary>
        /// Transmite inserts this text verbatim and unescaped inside nfseCabecMsg, so it must stay
        /// well-formed XML. Its version matches the versao "1.01" set on the lot and on each DPS.
        /// </summary>
        private const string CABECALHO = "<cabecalho xmlns=\"http://www.sped.fazenda.gov.br/nfse\" versao=\"1.01\"><versaoDados>1.01</versaoDados></cabecalho>";

        /// <summary>
        /// Exibe a versão final do plugin
        /// </summary>
        /// <param name="versao"></param>
        public void Versao(ref string versao)
        {
            // Only the short VERSAONOVA value is returned. The longer VERSAO tag stays internal to
            // the log output.
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Retorna as urls de produção e homologação
        /// </summary>
        /// <param name="producao"></param>
        /// <param name="homologacao"></param>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            // Both endpoints are fixed strings. The query methods in this class receive their
            // endpoint as the url parameter and pass it unchanged to Transmite.
            producao = "https://nfse.issnetonline.com.br/wsnfsenacional/{}/nfse.asmx";
            homologacao = "https://nfse.issnetonline.com.br/wsnfsenacional/homologacao/nfse.asmx";
        }

        /// <summary>
        /// Faz a validação do certificado do servidor
        /// </summary>
        /// <returns></returns>
        private static bool ValidaCertificado(Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Has the RemoteCertificateValidationCallback signature. It logs the server
            // certificate's subject and accepts the certificate only when the TLS layer reported
            // no policy errors at all.
            nfsecomum.Log.WriteLine(string.Format("Validando certificado: {0}", certificate.GetName()));
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Envio de lote sincrono, não implementado neste padrão
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            // Logs with the VERSAO tag and answers with the host's shared not-implemented
            // response. The url, certificate, tentativas and intervalo parameters are not read.
            nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = nfsecomum.Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        /// <summary>
        /// Converter a consulta de lote de XML para objeto tipado para transmissão
        /// </summary>
        /// <param name="envio"></param>
        /// <returns></returns>
        private ConsultarLoteDpsEnvio ConverteConsultarLoteRpsEnvio_DPS(nfsetipos.BeltaroConsultarLoteRpsEnvio envio)
        {
            // Copies the prestador's document, IM and the lot protocol into the national query
            // type. The CPF rule is "exactly 11 characters" and no punctuation is stripped first.
            // A formatted CPF such as "123.456.789-01" has 14 characters and is therefore tagged
            // CNPJ here, while the other converters in this class use "more than 11".
            var prest = envio.ConsultarLoteRpsEnvio.Prestador;

            var prestTomador = new tcIdentificacaoPessoaEmpresaComIM
            {
                Item = prest.CpfCnpj.Item,
                IM = prest.InscricaoMunicipal
            };

            if (prest.CpfCnpj.Item.Length == 11)
                prestTomador.ItemElementName = ItemChoiceType14.CPF;
            else
                prestTomador.ItemElementName = ItemChoiceType14.CNPJ;
                        
            // The protocol passes through untouched. BeltaroConsultarLoteRps serializes this
            // object with XmlSerializer before transmission.
            var consultarLote = new SyraLor_xsd_v01_01.ConsultarLoteDpsEnvio
            {
                Prestador = prestTomador,
                Protocolo = envio.ConsultarLoteRpsEnvio.Protocolo
            };
            return consultarLote;
        }

        /// <summary>
        /// Consulta se lote foi processado 
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Whatever branch runs, resposta ends as a ConsultarLoteRpsResposta XML string. Most
            // failures are turned into an E99 envelope rather than thrown, so callers must inspect
            // the Situacao and ListaMensagemRetorno elements.
            bool gera_NFSe = false;
            string xmlEnvio = null;
            string repostaOri = null;

            // The setting is trimmed and lowercased before comparison, so " Sim " selects the file
            // mode. Any other value, including an empty one, takes the SOAP ConsultarLoteDps path
            // in the else branch.
            gera_NFSe = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "gerarNFSe").Trim().ToLower().Equals("sim");

            if (gera_NFSe)
            {
                nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroConsultarLoteRps gerarNFSe" + VERSAO);
                string respPlugin = string.Empty;
                // gerarNFSe = sim == Salvou o arquivo na pasta Lotes.... entao retorno esse arquivo
                try
                {
                    // obtem dados do arquivo na pasta lotes de entrada, o arquivo tem o nome no padrao <cpfcnpj>.<protocolo>
                    string file = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
                    // The path is relative to the process's current directory. For CPF/CNPJ
                    // "12345678000199" and protocol "987" the file is lotes\12345678000199.987. A
                    // missing file leaves respPlugin empty, which later sends control to the range
                    // query fallback.
                    if (System.IO.File.Exists("lotes\\" + file))
                    {
                        StreamReader _sr = new StreamReader("lotes\\" + file);
                        // Only the first line of the file is read, so the stored response must sit
                        // on a single line. A multi-line XML is cut off, LoadXml below throws, and
                        // the outer catch answers with E99.
                        respPlugin = _sr.ReadLine();
                        nfsecomum.Log.WriteLine("RESPOSTA ARQUIVO:\n" + respPlugin);
                        _sr.Close();
                    }
                }
                catch (Exception e)
                {
                    // Situacao 1 with code E99 is the shape every local failure in this method
                    // produces. The return stops processing so that no further parsing runs on an
                    // empty value.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                            "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
                            "<Mensagem>Erro ao carregar arquivo" + e.Message + "</Mensagem>" +
                            "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                            "</MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    return;
                }

                // Fazendo o processamento do retorno
                try 
                {
                    // Setting XmlResolver to null keeps LoadXml from resolving external DTDs or
                    // entities. The same document object is reloaded with the range query response
                    // in the fallback branch.
                    var docResp = new XmlDocument { XmlResolver = null };
                    XmlNodeList nodeNumero = null;
                    XmlNodeList nodeData = null;
                    XmlNodeList nodeVerifica = null;
                    XmlNodeList nodeDtRps = null;
                    XmlNodeList nodeInfDPS = null;
                    XmlNodeList nodeIdentifica = null;

                    // variáveis de uso no retorno fallback
                    string nfNumero = "";
                    string nfSerie = "";
                    string nfTipo = "";
                    string nfDhEmi = "";

                    if (!string.IsNullOrEmpty(respPlugin))
                    {
                        docResp.LoadXml(respPlugin);
                        // Every lookup except InfDeclaracaoPrestacaoServico uses the "*" namespace
                        // wildcard, so prefixed or namespaced responses still match.
                        // InfDeclaracaoPrestacaoServico is matched by its exact qualified name.
                        // Numero returns matches in document order, so index 0 is whichever Numero
                        // appears first.
                        nodeNumero = docResp.GetElementsByTagName("Numero", "*");
                        nodeData = docResp.GetElementsByTagName("DataEmissao", "*");
                        nodeVerifica = docResp.GetElementsByTagName("CodigoVerificacao", "*");
                        nodeDtRps = docResp.GetElementsByTagName("DataEmissaoRps", "*");
                        nodeInfDPS = docResp.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
                        nodeIdentifica = docResp.GetElementsByTagName("IdentificacaoRps", "*");
                    
                        if (nodeIdentifica.Count > 0)
                        {
                            // The children are read by position: 0 is number, 1 is series and 2 is
                            // type. The element order must therefore be Numero, Serie, Tipo. With
                            // fewer than three children the indexer yields null, the dereference
                            // throws, and the outer catch answers E99.
                            nfNumero =  nodeIdentifica[0].ChildNodes[0].InnerText;
                            nfSerie =   nodeIdentifica[0].ChildNodes[1].InnerText;
                            nfTipo =    nodeIdentifica[0].ChildNodes[2].InnerText;
                        }

                        // checar se InfDeclaracaoPrestacaoServico foi retornado
                        if (nodeInfDPS != null && nodeInfDPS.Count > 0)
                        {
                            // Takes the second child of the first InfDeclaracaoPrestacaoServico as
                            // the emission date, which relies on that element's child order.
                            // DataEmissaoRps is used only when that element is absent.
                            nfDhEmi = nodeInfDPS[0].ChildNodes[1].InnerText;
                        }
                        // se o InfDeclaracaoPrestacaoServico nao retornar nada, tenta o DataEmissaoRps
                        else if (nodeDtRps != null && nodeDtRps.Count > 0)
                        {
                            nfDhEmi = nodeDtRps[0].InnerText;
                        }

                        // Turns a date without a time into a full timestamp. A 10-character
                        // yyyy-MM-dd value becomes yyyy-MM-ddT00:00:00 (19 characters), and values
                        // of 12 or more characters are left alone. When no date node was found the
                        // empty string becomes just "T00:00:00".
                        if (nfDhEmi.Length < 12) nfDhEmi += "T00:00:00";
                    }

                    // Any Numero in the saved file counts as success and yields Situacao 4 with
                    // one CompNfse. nodeVerifica[0] and nodeData[0] must also exist, since a
                    // missing one throws into the outer catch. Competencia repeats DataEmissao,
                    // and the Rps Status here is 0, while the fallback envelope writes 1.
                    if (nodeNumero != null && nodeNumero.Count > 0)
                    {
                        resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\"><Situacao>4</Situacao><ListaNfse>\n<CompNfse><Nfse>" +
                                "<InfNfse><Numero>" + nodeNumero[0].InnerText +
                                "</Numero>" +
                                "<CodigoVerificacao>" + nodeVerifica[0].InnerText + "</CodigoVerificacao>" +
                                "<DataEmissao>" + nodeData[0].InnerText + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + 
                                 nfNumero +"</Numero><Serie>"+ nfSerie +"</Serie><Tipo>"+ nfTipo +"</Tipo></IdentificacaoRps><DataEmissao>"+ nfDhEmi +"</DataEmissao> <Status>0</Status></Rps><Competencia>" + 
                                nodeData[0].InnerText + "</Competencia>" +
                                "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                    }
                    else
                    {
                        // Monta resposta no formato CONSULTAR NFSE POR RPS pois a interface exige isso
                        var envio_consulta = new nfsetipos.BeltaroConsultarNfseEnvio();

                        // Caso o ambiente do envio para prefeitura seja producao, entao usa-se o ambiente producao, caso contrario o ambiente de homologacao
                        envio_consulta.Ambiente = envio.Ambiente == "p" ? SyraLor_xsd_v01_01.TSTipoAmbiente.Item1.ToString() : SyraLor_xsd_v01_01.TSTipoAmbiente.Item2.ToString();
                        // The fallback copies the lot request's user and password into a
                        // ConsultarNfse request whose environment name is derived from
                        // envio.Ambiente, so it runs against the same environment as the lot
                        // query.
                        envio_consulta.Credenciais = new nfsetipos.tcCredenciais { Senha = envio.Credenciais.Senha, Usuario = envio.Credenciais.Usuario };
                        // The lot protocol is used as both the first and last NFS-e number of the
                        // range, so the query asks for exactly one note. BeltaroConsultarNfse then
                        // overwrites resposta, and that text is parsed below.
                        envio_consulta.ConsultarNfseFaixaEnvio = new nfsetipos.ConsultarNfseFaixaEnvio
                        {
                            Prestador = new nfsetipos.tcIdentificacaoPrestador { InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal, CpfCnpj = new nfsetipos.tcCpfCnpj { Item = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item } },
                            Pagina = null,
                            Faixa = new nfsetipos.ConsultarNfseFaixaEnvioFaixa
                            {
                                NumeroNfseInicial = envio.ConsultarLoteRpsEnvio.Protocolo,
                                NumeroNfseFinal = envio.ConsultarLoteRpsEnvio.Protocolo
                            }
                        };

                        // faz a consulta da nfse pela faixa
                        BeltaroConsultarNfse(envio_consulta, url, certificado, ref resposta);

                        // Fazendo o processamento do retorno
                        try
                        {
                            // carrega XML do retorno
                            docResp.LoadXml(resposta);
                            // docResp.LoadXml replaces the file's content with the range query
                            // response. If that response is not XML, LoadXml throws and the inner
                            // catch answers E99 with the parser's message.
                            nodeNumero = docResp.GetElementsByTagName("Numero", "*");
                            nodeData = docResp.GetElementsByTagName("DataEmissao", "*");
                            nodeVerifica = docResp.GetElementsByTagName("CodigoVerificacao", "*");
                            nodeIdentifica = docResp.GetElementsByTagName("IdentificacaoRps", "*");
                            nodeDtRps = docResp.GetElementsByTagName("DataEmissaoRps", "*");
                            nodeInfDPS = docResp.GetElementsByTagName("InfDeclaracaoPrestacaoServico");

                            // identifica pelo rps
                            if (nodeIdentifica.Count > 0)
                            {
                                nfNumero =  nodeIdentifica[0].ChildNodes[0].InnerText;
                                nfSerie =   nodeIdentifica[0].ChildNodes[1].InnerText;
                                nfTipo =    nodeIdentifica[0].ChildNodes[2].InnerText;
                            }

                            // checar se InfDeclaracaoPrestacaoServico foi retornado
                            if (nodeInfDPS != null && nodeInfDPS.Count > 0)
                            {
                                nfDhEmi = nodeInfDPS[0].ChildNodes[1].InnerText;
                            }
                            // se o InfDeclaracaoPrestacaoServico nao retornar nada, tenta o DataEmissaoRps
                            else if (nodeDtRps != null && nodeDtRps.Count > 0)
                            {
                                nfDhEmi = nodeDtRps[0].InnerText;
                            }

                            // Uses the same date-only padding as for the file. If the file already
                            // produced a padded value and this response has no date nodes, the
                            // earlier value is kept unchanged.
                            if (nfDhEmi.Length < 12) nfDhEmi += "T00:00:00";

                            // This success envelope differs from the file-based one. It adds
                            // versao "2.00" on Nfse, trims every copied value and writes Rps
                            // Status 1. Only number, verification code, emission date and RPS
                            // identification come from the response, and the values, service,
                            // organ and flag elements are constant literal text.
                            if (nodeNumero != null && nodeNumero.Count > 0)
                            {
                                // monta a resposta
                                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" +
                                        "<CompNfse>" +
                                        "<Nfse versao=\"2.00\"><InfNfse><Numero>" + nodeNumero[0].InnerText.Trim() +
                                        "</Numero>" +
                                        "<CodigoVerificacao>" + nodeVerifica[0].InnerText.Trim() + "</CodigoVerificacao>" +
                                        "<DataEmissao>" + nodeData[0].InnerText.Trim() + "</DataEmissao>" +
                                        "<ValoresNfse><ValorLiquidoNfse>0</ValorLiquidoNfse></ValoresNfse><EnderecoPrestadorServico /><OrgaoGerador><CodigoMunicipio>0</CodigoMunicipio><Uf>xx</Uf></OrgaoGerador><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + 
                                        nfNumero + "</Numero><Serie>"+ 
                                        nfSerie +"</Serie><Tipo>"+ 
                                        nfTipo +"</Tipo></IdentificacaoRps><DataEmissao>"+ 
                                        nfDhEmi +"</DataEmissao> <Status>1</Status></Rps><Competencia>" + 
                                        nodeData[0].InnerText.Trim() +
                                        "</Competencia><Servico><Valores><ValorServicos>0</ValorServicos></Valores><IssRetido>1</IssRetido><ItemListaServico>x</ItemListaServico><Discriminacao>x</Discriminacao><CodigoMunicipio>0</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico><Prestador /><OptanteSimplesNacional>1</OptanteSimplesNacional><IncentivoFiscal>1</IncentivoFiscal>" +
                                        "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                            }
                            else
                            {
                                // monta resposta com erro
                                var doc_erro = new XmlDocument { XmlResolver = null };
                                // A response with no Numero is treated as an error answer. The
                                // first Codigo, Mensagem and Correcao in any namespace are copied
                                // with InnerXml, which keeps any escaped text as-is. If any of the
                                // three is absent, the null item is dereferenced and the catch
                                // below produces the E99 envelope.
                                doc_erro.LoadXml(resposta);
                                var nodeCodigoNfse = doc_erro.GetElementsByTagName("Codigo", "*");
                                var nodeMensagemNfse = doc_erro.GetElementsByTagName("Mensagem", "*");
                                var nodeCorrecaoNfse = doc_erro.GetElementsByTagName("Correcao", "*");
                                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                                        "<ListaMensagemRetorno><MensagemRetorno><Codigo>" + nodeCodigoNfse[0].InnerXml +
                                        "</Codigo>" +
                                        "<Mensagem>" + nodeMensagemNfse[0].InnerXml + "</Mensagem>" +
                                        "<Correcao>" + nodeCorrecaoNfse[0].InnerXml + "</Correcao>" +
                                        "</MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                            }
                        }
                        catch (Exception e)
                        {
                            // This inner catch covers parsing of the range query response. The
                            // outer catch below covers the file parsing, the file-based envelope
                            // and building or sending the range request. Both produce the same E99
                            // shape carrying the exception message.
                            resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                                    "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
                                    "<Mensagem>" + e.Message + "</Mensagem>" +
                                    "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                                    "</MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                        }
                    }
                }
                catch (Exception e)
                {
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                            "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
                            "<Mensagem>" + e.Message + "</Mensagem>" +
                            "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                            "</MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            else
            {
                // The SOAP path converts the request to the national ConsultarLoteDpsEnvio type,
                // serializes it, sends it, extracts the result element and converts that into the
                // host's lot response.
                nfsecomum.Log.WriteLine("plugin_syralor_rtc BeltaroConsultarLoteRps " + VERSAO);
                // Chama a consulta do lote
                var envio_consultaLoteDPS = ConverteConsultarLoteRpsEnvio_DPS(envio);

                // converte para string para enviar em operação na prefeitura
                var serializerLoteDPS = new XmlSerializer(typeof(ConsultarLoteDpsEnvio));
                // XmlSerializer writes into the MemoryStream, and the bytes are decoded as UTF-8
                // into xmlEnvio. The using block disposes the stream once the string exists.
                using (var memoryStream = new MemoryStream())
                {
                    serializerLoteDPS.Serialize(memoryStream, envio_consultaLoteDPS);
                    xmlEnvio = Encoding.UTF8.GetString(memoryStream.ToArray());
                }

                // remove xsi
                xmlEnvio = xmlEnvio.Replace("<?xml version=\"1.0\"?>", "");
                // Removes the literal declaration text and the xsd/xsi namespace attributes,
                // including the trailing space, so the fragment can be embedded inside
                // nfseDadosMsg. Replace only matches these exact strings.
                xmlEnvio = xmlEnvio.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", "");
                nfsecomum.Log.WriteLine("ENVIO convertido\n" + xmlEnvio);

                // envia para a prefeitura
                try
                {
                    // Transmite returns the body of HTTP error responses as well as successful
                    // ones and only throws when no response exists. A fault body, non-XML text or
                    // a missing result element all end in the catch below.
                    repostaOri = Transmite(url, certificado, "ConsultarLoteDps", xmlEnvio);

                    var doc = new XmlDocument { XmlResolver = null };
                    doc.LoadXml(repostaOri);

                    // Binding the "nfse" prefix to the national namespace lets the XPath find
                    // ConsultarLoteDpsResposta at any depth, whatever prefix the server itself
                    // uses for that namespace.
                    var ns = new XmlNamespaceManager(doc.NameTable);
                    ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                    ns.AddNamespace("nfse", "http://www.sped.fazenda.gov.br/nfse");

                    var node = doc.SelectSingleNode("//nfse:ConsultarLoteDpsResposta", ns);

                    if (node == null)
                    {
                        throw new Exception("Resposta DPS não encontrada no SOAP");
                    }

                    // Keeps only that element's OuterXml, dropping the SOAP envelope, so
                    // ConverteConsultarLoteRpsRespostaOrig sees the bare response.
                    repostaOri = node.OuterXml;

                    nfsecomum.Log.WriteLine("XML LIMPO:\n" + repostaOri);
                }
                catch (Exception e)
                {
                    // Any transmission or extraction failure yields Situacao 3 with a fixed
                    // message, the exception text in Correcao, and an iso-8859-1 declaration
                    // prefixed. The return skips the response conversion.
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" + "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro ao consultar lote</Mensagem><Correcao>" + e.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    return;
                }

                // tratando resposta da prefeitura para padrão do Beltaro
                resposta = ConverteConsultarLoteRpsRespostaOrig(repostaOri, envio);

                nfsecomum.Log.WriteLine("RESPOSTA convertida\n" + resposta);
            }
        }

        /// <summary>
        /// Converte consulta de lote para XML no padrão que a prefeitura espera
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            // Validates the input, then strips ".", "/" and "-" and trims the document. For
            // example "12.345.678/0001-99" becomes "12345678000199". A null ConsultarLoteRpsEnvio
            // or CpfCnpj would surface as a NullReferenceException rather than these messages.
            if (orig == null) throw new Exception("Origem BeltaroConsultarLoteRpsEnvio vazio");
            if (orig.ConsultarLoteRpsEnvio.Prestador == null) throw new Exception("CPF/CNPJ do prestador não informado");

            string cnpj = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item.Replace(".", "").Replace("/", "").Replace("-", "").Trim();
            var envio = new ConsultarLoteRpsEnvio()
            {
                Prestador = new ConsultarLoteRpsEnvioPrestador() { CpfCnpj = new ConsultarLoteRpsEnvioPrestadorCpfCnpj() },
                Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo
            };

            // More than 11 characters after stripping goes to Cnpj, and 11 or fewer goes to Cpf.
            // The municipal registration is set only when it has visible characters, otherwise it
            // stays unset.
            if (cnpj.Length > 11) envio.Prestador.CpfCnpj.Cnpj = cnpj; else envio.Prestador.CpfCnpj.Cpf = cnpj;
            if (!string.IsNullOrWhiteSpace(orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal))
            {
                envio.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            }

            return envio;
        }

        /// <summary>
        /// Converte objeto do Beltaro para tcLoteDps, estrutura de lote de DPS do portal
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="orig"></param>
        /// <param name="complementoServicos"></param>
        /// <returns></returns>
        private tcLoteDps ConverteEnviarLoteDps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, nfsetipos.EnviarLoteRpsEnvio orig, nfsetipos.tcComplementoServico[] complementoServicos)
        {
            // Pega informações do lote 
            var lote = orig.LoteRps;

            // Converte para o formato do portal
            var portalLote = new tcLoteDps
            {
                Id = "Lote" + lote.Id,
                versao = "1.01",
                NumeroLote = lote.NumeroLote,
                QuantidadeDps = lote.QuantidadeRps.ToString()
            };

            // Carrega informações do prestador
            portalLote.Prestador = new tcIdentificacaoPessoaEmpresaComIM();
            // Each RPS in the lot becomes one TCDPS inside a tcLoteDps with Id "Lote"+lote.Id and
            // versao 1.01. The lot-level prestador uses lote.CpfCnpj: more than 11 characters is
            // CNPJ (for example 14 digits), otherwise CPF (for example 11 digits).
            string cpfCnpjPrest = lote.CpfCnpj.Item;
            if (cpfCnpjPrest.Length > 11) // Caso seja CNPJ
            {
                portalLote.Prestador.Item = cpfCnpjPrest;
                portalLote.Prestador.ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType14.CNPJ;
            }
            else // Caso contrário, será CPF
            {
                portalLote.Prestador.Item = cpfCnpjPrest;
                portalLote.Prestador.ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType14.CPF;
            }
            portalLote.Prestador.IM = lote.InscricaoMunicipal;

            // Incluir uma lista de dps de acordo com os ListaRps fornecidas, até porque cada rps pode ser de tomadores diferentes
            portalLote.ListaDps = new SyraLor_xsd_v01_01.TCDPS[lote.QuantidadeRps]; // tag <ListaDPS> equivalente a tag <ListaRps>

            // gera um formato de fuso '-03:00'
            string fuso = DateTime.Now.ToString("zzz");

            // Percorre todo o array de ListaRps
            for (int i = 0; i < lote.QuantidadeRps; i++)
            {
                // trata a declaracao de lista rps beltaro
                var declaracaoOrig = lote.ListaRps[i].InfDeclaracaoPrestacaoServico;

                // cria a declaração
                var dpsnacional = new SyraLor_xsd_v01_01.TCDPS();
                // The array is sized by QuantidadeRps and the loop indexes ListaRps by the same
                // count, so ListaRps must hold at least that many entries. fuso holds the
                // machine's current UTC offset and is applied to every dhEmi, whatever the offset
                // at the RPS's own date.
                dpsnacional.versao = "1.01";
                dpsnacional.infDPS = new SyraLor_xsd_v01_01.TCInfDPS();
                var declaracao = dpsnacional.infDPS;

                // Production takes the municipality from the lot complement's prestador address.
                // Homologation uses LOCAL_HOMOLOG. The same value feeds cLocEmi and the DPS Id.
                var cLocPrestacao = envio.Ambiente == "p" ? envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio.ToString() : LOCAL_HOMOLOG;

                var serieRPS = envio.Ambiente == "p" ? declaracaoOrig.Rps.IdentificacaoRps.Serie : SERIE_HOMOLOG;

                // The Id is "DPS" + municipality + "2" for CNPJ or "1" for CPF + document padded
                // to 14 + series padded to 5 + number padded to 15. For a 7-character
                // municipality, CNPJ "12345678000199", series "1" and number "42" this gives 45
                // characters ending 12345678000199 00001 000000000000042. A CPF "12345678901" pads
                // to "00012345678901". PadLeft never truncates, so longer inputs lengthen the Id.
                declaracao.Id = "DPS" + (cLocPrestacao +                                                       // codigo do municipio
                                         (lote.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item.Length > 11 ? "2" : "1") + 
                                         lote.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item.PadLeft(14, '0') +  // cnpj ou cpf - depende da pessoa
                                         (serieRPS.PadLeft(5, '0')) +                   // serie com 5 digitos
                                         lote.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.PadLeft(15, '0')); // numero com 15 digitos

                // tpEmit is fixed to Item1 for every DPS, which makes
                // ConverteValoresTributacaoServico drop vReceb. dhEmi is the RPS emission time in
                // yyyy-MM-ddTHH:mm:ss followed by the fuso offset, and dCompet keeps only the date
                // of Competencia.
                declaracao.tpAmb = envio.Ambiente == "p" ? SyraLor_xsd_v01_01.TSTipoAmbiente.Item1 : SyraLor_xsd_v01_01.TSTipoAmbiente.Item2;
                declaracao.tpEmit = SyraLor_xsd_v01_01.TSEmitenteDPS.Item1;
                declaracao.verAplic = VER_APLIC;
                declaracao.serie = serieRPS;
                declaracao.nDPS = declaracaoOrig.Rps.IdentificacaoRps.Numero;
                declaracao.dhEmi = declaracaoOrig.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + fuso;
                declaracao.cLocEmi = cLocPrestacao;
                declaracao.dCompet = declaracaoOrig.Competencia.ToString("yyyy-MM-dd");

                // Informações do prestador
                string nuncaEnviarInscProv = Funcoes.FunGenericas.BuscaComplementosConfigurador(cpfCnpjPrest, "naoEnviarInscricaoMunicipalPrestador");
                // IM is sent as null when the "naoEnviarInscricaoMunicipalPrestador" setting
                // equals "sim" in any letter case. Otherwise it comes from
                // envio.EnviarLoteRpsEnvio.LoteRps rather than from the orig parameter. The
                // regTrib created in this initializer is replaced further down.
                string inscricaoMunicipalPrestador = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
                declaracao.prest = new TCInfoPrestador
                {
                    Item = cpfCnpjPrest,
                    ItemElementName = cpfCnpjPrest.Length > 11 ? SyraLor_xsd_v01_01.ItemChoiceType1.CNPJ : SyraLor_xsd_v01_01.ItemChoiceType1.CPF,
                    IM = nuncaEnviarInscProv.Equals("sim", StringComparison.OrdinalIgnoreCase) ? null : inscricaoMunicipalPrestador,
                    CAEPF = null,
                    regTrib = new TCRegTrib
                    {
                        opSimpNac = SyraLor_xsd_v01_01.TSOpSimpNac.Item1,
                        regEspTrib = SyraLor_xsd_v01_01.TSRegEspTrib.Item0
                    }
                };

                // Informações do regime tributário
                var regTrib = new TCRegTrib();
                // OptSimpNac records which opSimpNac branch was taken (1, 2 or 3) so the
                // regApTribSN decision below can test a plain int. For example,
                // OptanteSimplesNacional 1 with RegimeEspecialTributacao 5 gives Item2 and 2, and
                // OptanteSimplesNacional 1 with regime 0 gives Item3 and 3.
                int OptSimpNac = 0;
                if (declaracaoOrig.OptanteSimplesNacional == 2)
                {
                    regTrib.opSimpNac = SyraLor_xsd_v01_01.TSOpSimpNac.Item1;

                    OptSimpNac = 1;
                }
                else
                {
                    switch (declaracaoOrig.RegimeEspecialTributacao)
                    {
                        case 5:
                            regTrib.opSimpNac = SyraLor_xsd_v01_01.TSOpSimpNac.Item2;

                            OptSimpNac = 2;
                            break;
                        default:
                            regTrib.opSimpNac = SyraLor_xsd_v01_01.TSOpSimpNac.Item3;

                            OptSimpNac = 3;
                            break;
                    }
                }

                // regApTribSN is marked as specified only in the Item3 case. The "regApTribSN"
                // setting is matched exactly: "1", "2" and "3" map to Item1, Item2 and Item3,
                // while anything else, including " 2" with a space or an empty value, falls back
                // to Item1.
                regTrib.regApTribSNSpecified = false;
                if (OptSimpNac == 3)
                {
                    regTrib.regApTribSNSpecified = true;

                    string vsRegimeApuraoSimpNac = Funcoes.FunGenericas.BuscaComplementosConfigurador(cpfCnpjPrest, "regApTribSN");
                    switch (vsRegimeApuraoSimpNac)
                    {
                        case "1": regTrib.regApTribSN = SyraLor_xsd_v01_01.TSRegimeApuracaoSimpNac.Item1; break;
                        case "2": regTrib.regApTribSN = SyraLor_xsd_v01_01.TSRegimeApuracaoSimpNac.Item2; break;
                        case "3": regTrib.regApTribSN = SyraLor_xsd_v01_01.TSRegimeApuracaoSimpNac.Item3; break;
                        default: regTrib.regApTribSN = SyraLor_xsd_v01_01.TSRegimeApuracaoSimpNac.Item1; break;
                    }
                }
                else
                {
                    regTrib.regApTribSNSpecified = false;
                }

                // Maps RegimeEspecialTributacao 1, 2, 3 and 4 to Item3, Item2, Item6 and Item1.
                // Any other code, such as 0 or 5, leaves regEspTrib at the value a new TCRegTrib
                // starts with.
                switch (declaracaoOrig.RegimeEspecialTributacao)
                {
                    case 1:
                        regTrib.regEspTrib = SyraLor_xsd_v01_01.TSRegEspTrib.Item3;
                        break;
                    case 2:
                        regTrib.regEspTrib = SyraLor_xsd_v01_01.TSRegEspTrib.Item2;
                        break;
                    case 3:
                        regTrib.regEspTrib = SyraLor_xsd_v01_01.TSRegEspTrib.Item6;
                        break;
                    case 4:
                        regTrib.regEspTrib = SyraLor_xsd_v01_01.TSRegEspTrib.Item1;
                        break;
                }

                // Replaces the regTrib from the prestador initializer, so the opSimpNac Item1 and
                // regEspTrib Item0 written there never reach the output.
                declaracao.prest.regTrib = regTrib;

                // Adiciona declaração retornada na lista de DPS
                portalLote.ListaDps[i] = dpsnacional;

                // informações de substituição
                if (declaracaoOrig.Rps.RpsSubstituido != null)
                {
                    // The DPS reference was stored in ListaDps just before this, so everything
                    // assigned from here on still shows up in the lot. The substitution group is
                    // built only when the RPS names a replaced RPS, and ConverteSubstituicao
                    // throws if that RPS has no number.
                    declaracao.subst = ConverteSubstituicao(declaracaoOrig.Rps.RpsSubstituido);
                }

                // Converte informcaçoes de tomador - obrigatorio no RTC mas seu preenchimento na prática não é obrigatorio, porém precisa estar la
                declaracao.toma = ConverteTomador(declaracaoOrig.Tomador);
                // Converte dados do serviço 
                declaracao.serv = ConverteServico(declaracaoOrig.Servico);

                // This must run after ConverteServico, which would otherwise overwrite it. In
                // homologation the place of service becomes LOCAL_HOMOLOG and cTribMun becomes
                // COD_TRIB_MUN_HOMOLOG, unpadded, unlike the three-digit padding ConverteCServ
                // applies.
                if (envio.Ambiente != "p")
                {
                    declaracao.serv.locPrest = new TCLocPrest()
                    {
                        Item = LOCAL_HOMOLOG,
                        ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType3.cLocPrestacao
                    };

                    declaracao.serv.cServ.cTribMun = COD_TRIB_MUN_HOMOLOG;
                }

                // converte dados de valores da tributação sobre serviço
                declaracao.valores = ConverteValoresTributacaoServico(declaracao.tpEmit, declaracaoOrig, complementoServicos);
                
                // em homologação envia aliquota fixa
                declaracao.valores.trib.tribMun.pAliq = envio.Ambiente == "p" ? declaracao.valores.trib.tribMun.pAliq : "3.00";

                // The line above forces pAliq to "3.00" in homologation even when the tax
                // conversion left it null, and keeps the converted value in production. Exceptions
                // from ConverteIBSCBS, such as missing IBS/CBS data or an unknown code, leave this
                // method, so no partial lot is returned.
                declaracao.IBSCBS = ConverteIBSCBS(declaracaoOrig);
            }

            return portalLote;
        }

        /// <summary>
        /// Converte informações de substituição
        /// </summary>
        /// <param name="rpsSubstituido"></param>
        /// <returns></returns>
        private TCSubstituicao ConverteSubstituicao(nfsetipos.tcIdentificacaoRps rpsSubstituido)
        {
            // Null input yields null. An empty RPS number throws, which stops the whole lot
            // conversion. Otherwise the RPS number goes into chSubstda as given, with the fixed
            // reason code Item99 and a fixed reason text.
            if (rpsSubstituido == null) return null;

            var subst = new TCSubstituicao();

            if (!string.IsNullOrEmpty(rpsSubstituido.Numero))
            {
                subst.chSubstda = rpsSubstituido.Numero;
            }
            else
            {
                throw new Exception("Chave da NFS-e substituída não informada.");
            }

            subst.cMotivo = TSCodJustSubst.Item99;
            subst.xMotivo = "Substituição de NFS-e";

            return subst;
        }

        /// <summary>
        /// Converte dados do tomador
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private TCInfoPessoa ConverteTomador(nfsetipos.tcDadosTomador orig)
        {
            // Throws when the tomador, its CPF/CNPJ or its name is missing, so a single incomplete
            // RPS fails the lot. The document type comes from length: more than 11 characters is
            // CNPJ, otherwise CPF.
            if (orig == null) throw new Exception("Tomador é obrigatório no DPS");

            var result = new TCInfoPessoa();

            if (orig.IdentificacaoTomador == null ||
                orig.IdentificacaoTomador.CpfCnpj == null ||
                string.IsNullOrEmpty(orig.IdentificacaoTomador.CpfCnpj.Item))
            {
                throw new Exception("CPF/CNPJ do tomador é obrigatório.");
            }

            string doc = orig.IdentificacaoTomador.CpfCnpj.Item;

            if (doc.Length > 11)
            {
                result.Item = doc;
                result.ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType2.CNPJ;
            }
            else
            {
                result.Item = doc;
                result.ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType2.CPF;
            }

            if (string.IsNullOrWhiteSpace(orig.RazaoSocial))
                throw new Exception("Nome/Razão Social do tomador é obrigatório");

            result.xNome = orig.RazaoSocial;

            if (orig.Endereco != null)
            {
                // An address is always built as national (TCEnderNac), with cMun taken from the
                // text of CodigoMunicipio and the CEP copied as given. Unlike MapearEndereco,
                // there is no foreign branch here.
                var endereco = new TCEndereco();

                endereco.xLgr = orig.Endereco.Endereco;
                endereco.nro = orig.Endereco.Numero;
                endereco.xBairro = orig.Endereco.Bairro;
                endereco.xCpl = orig.Endereco.Complemento;
                endereco.Item = new TCEnderNac
                {
                    cMun = orig.Endereco.CodigoMunicipio.ToString(),
                    CEP = orig.Endereco.Cep
                };

                result.end = endereco;
            }
            // The null-conditional reads leave fone and email null when Contato is absent instead
            // of throwing.
            result.fone = orig.Contato?.Telefone;
            result.email = orig.Contato?.Email;

            return result;
        }

        /// <summary>
        /// Converte dados do serviço
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private TCServ ConverteServico(nfsetipos.tcDadosServico orig)
        {
            // No null check happens here. ConverteLocPrest runs first and throws for a null orig,
            // before ConverteCServ would.
            var result = new SyraLor_xsd_v01_01.TCServ();

            // campos obrigatórios
            result.locPrest = ConverteLocPrest(orig);
            result.cServ = ConverteCServ(orig);

            return result;
        }

        // MONTA CAMPOS DE SERVIÇO DE "LUGAR DA PRESTAÇÃO - campos obrigatórios"

        /// <summary>
        /// Converte informações do local de prestação do serviço
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private TCLocPrest ConverteLocPrest(nfsetipos.tcDadosServico orig)
        {
            // Validates the text form of CodigoMunicipio and returns it tagged as cLocPrestacao.
            // In homologation ConverteEnviarLoteDps later replaces the whole object.
            if (orig == null) throw new Exception("Objeto de dados do serviço (orig) não informado.");
            if (string.IsNullOrWhiteSpace(orig.CodigoMunicipio.ToString()))
                throw new Exception("Código do município da prestação é obrigatório");

            return new TCLocPrest
            {
                Item = orig.CodigoMunicipio.ToString(),
                ItemElementName = SyraLor_xsd_v01_01.ItemChoiceType3.cLocPrestacao
            };
        }

        /// <summary>
        /// Converte informações do serviço
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private TCCServ ConverteCServ(nfsetipos.tcDadosServico orig)
        {
            if (orig == null) throw new Exception("Objeto de dados do serviço (orig) não informado.");
            // The checks run in order: ItemListaServico, then Discriminacao, then CodigoNbs. The
            // first missing value throws with its own message. ItemListaServico is copied into
            // cTribNac without any reformatting.
            if (string.IsNullOrWhiteSpace(orig.ItemListaServico))
                throw new Exception("Item da lista de serviço (cTribNac) é obrigatório");

            // o item da lista de serviço é enviado sem formatação adicional
            string cTribNac = orig.ItemListaServico;
            
            if (string.IsNullOrWhiteSpace(orig.Discriminacao))
                throw new Exception("Descrição do serviço (xDescServ) é obrigatória");

            // Caps the description at 2000 characters. A 2500-character text keeps its first 2000,
            // and a 300-character text passes whole.
            string xDescServ = orig.Discriminacao.Substring(0, Math.Min(2000, orig.Discriminacao.Length));

            if (string.IsNullOrWhiteSpace(orig.CodigoNbs))
                throw new Exception("Código NBS (cNBS) é obrigatório");

            var result = new TCCServ
            {
                cTribNac = cTribNac,
                xDescServ = xDescServ,
                cNBS = orig.CodigoNbs
            };

            // opcional o cTribMun somente se tiver, porque o NBS é 100% obrigatório para o RTC
            if (!string.IsNullOrWhiteSpace(orig.CodigoTributacaoMunicipio))
            {
                // cTribMun is padded on the left to three digits, so "7" becomes "007" and "1234"
                // stays "1234". When the source value is blank, cTribMun is left unset.
                result.cTribMun = orig.CodigoTributacaoMunicipio.PadLeft(3, '0');
            }


            return result;
        }

        /// <summary>
        /// Converte informações de valores da tributação sobre serviço
        /// </summary>
        /// <param name="tpEmit"></param>
        /// <param name="declaracaoOrig"></param>
        /// <param name="complementoServicos"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private TCInfoValores ConverteValoresTributacaoServico(
            TSEmitenteDPS tpEmit,                        // Obrigatório para calcular se vamos utilizar o vReceb ou não
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig,  // contém o restante dos dados
            nfsetipos.tcComplementoServico[] complementoServicos)      // para pegar o parâmetro de PisCofins quando necessitar
        {
            // Assembles the service value, optional discounts, ISS data, federal withholdings,
            // PIS/COFINS and tax totals from the RPS values. The first complementoServicos entry
            // supplies the PIS/COFINS CST and rates for every RPS.
            var result = new TCInfoValores();
            var valoresOrig = declaracaoOrig.Servico.Valores;

            //
            // vServPrest
            //
            result.vServPrest = new TCVServPrest
            {
                vServ = valoresOrig.ValorServicos.ToString("0.00").Replace(",", "."),
                vReceb = valoresOrig.ValorServicos.ToString("0.00").Replace(",", ".")
            };

            // vServ and vReceb are formatted as "0.00" in the current culture with the comma then
            // replaced. For example 1500.5 becomes "1500,50" and then "1500.50". vReceb is cleared
            // unless tpEmit is Item3, and both callers in this class pass Item1.
            if (
                // Emissão da NFS-e pelo tomador ou intermediário
                // Emissão da NFS-e pelo prestador no modo emissão pelo tomador
                // Emissão da NFS-e por emissor nacional no modo emissão pelo tomador
                // Emissão da NFS-e por emissor nacional no modo emissão pelo intermediário
                tpEmit != TSEmitenteDPS.Item3
                )
            {
                // somente pode ser enviado em operações por tomador ou intermediário
                result.vServPrest.vReceb = null;
            }

            //
            // Descontos
            //
            if (valoresOrig.DescontoIncondicionado > 0 || valoresOrig.DescontoCondicionado > 0)
            {
                // The discount group is created only when at least one discount is positive, and
                // each discount inside it is also written only when positive.
                result.vDescCondIncond = ConverteDescontos(valoresOrig);
            }

            //
            // trib - Informações da tributação sobre o serviço prestado
            result.trib = new TCInfoTributacao();

            //
            // tribMun - Informações de tributação no ISSQN
            result.trib.tribMun = new TCTribMunicipal();

            // Codes 2 and 3 both map to Item4, and code 5 maps to Item2. Codes 6, 7 and any
            // unknown code fall to the default Item1; 6 and 7 additionally get the suspension
            // group further down.
            switch (declaracaoOrig.Servico.ExigibilidadeISS)
            {
                case 1: // 1 - Exigível
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item1;
                    break;
                        
                case 2: // 2 - Não Incidência
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item4;
                    break;
                        
                case 3: // 3 - Isenção
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item4;
                    break;

                case 4: // 4 - Substituição Tributária
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item3;
                    break;

                case 5: // 5 - Por Competência
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item2;
                    break;

                default: // Default coloca em Exigível
                    result.trib.tribMun.tribISSQN = TSTribISSQN.Item1;
                    break;
            }

            //
            // ISS Retido
            switch (declaracaoOrig.Servico.IssRetido)
            {
                // IssRetido 1 gives Item2, and any other value, including 0 or 2, gives Item1.
                case 1:
                    result.trib.tribMun.tpRetISSQN = TSTipoRetISSQN.Item2;
                    break;
                default:
                    result.trib.tribMun.tpRetISSQN = TSTipoRetISSQN.Item1;
                    break;
            }

            //
            // Aliquota do ISS
            // enviar somente quando o regime especial for 3 e o ISSQN for retido
            result.trib.tribMun.pAliq = null; // inicializar pAliq
            
            // Because the switch above only yields Item1 or Item2, pAliq is sent here only for
            // regime 3 with IssRetido 1. For example, a rate of 2.5 becomes "2.50", and in every
            // other case pAliq stays null.
            var vsRegimeTribut = declaracaoOrig.RegimeEspecialTributacao;
            if (vsRegimeTribut == 3 &&
                (result.trib.tribMun.tpRetISSQN == TSTipoRetISSQN.Item2 || result.trib.tribMun.tpRetISSQN == TSTipoRetISSQN.Item3))
            {
                result.trib.tribMun.pAliq = valoresOrig.Aliquota.ToString("0.00").Replace(",", ".");
            }

            //
            // Imunidade e Exigibilidade Suspensa
            result.trib.tribMun.tpImunidadeSpecified = false;

            // ExigibilidadeISS 6 and 7 turn on tpImunidade with Item0 and create exigSusp with no
            // process number. Code 6 sets tpSusp to Item1 and code 7 sets Item2.
            if (declaracaoOrig.Servico.ExigibilidadeISS == 6 ||
                declaracaoOrig.Servico.ExigibilidadeISS == 7)
            {
                result.trib.tribMun.tpImunidadeSpecified = true;
                result.trib.tribMun.exigSusp = new TCExigSuspensa();
                result.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item0;
                result.trib.tribMun.exigSusp.nProcesso = null;

                switch (declaracaoOrig.Servico.ExigibilidadeISS)
                {
                    case 6:
                        result.trib.tribMun.exigSusp.tpSusp = TSOpExigSuspensa.Item1;
                        break;
                        
                    case 7:
                        result.trib.tribMun.exigSusp.tpSusp = TSOpExigSuspensa.Item2;
                        break;
                }

            }

            /////
            // Informações de tributação de outros tributos federais.
            /////
            result.trib.tribFed = new TCTribFederal();

            // vRetCP - Valor da Retenção da CP
            if (valoresOrig.ValorInss > 0)
            {
                // tribFed is always created. vRetCP and vRetIRRF are written only for positive
                // INSS and IR values, using the same comma-to-dot formatting as vServ.
                result.trib.tribFed.vRetCP = valoresOrig.ValorInss.ToString("0.00").Replace(",", ".");
            }

            // vRetIRRF - Valor da Retenção do IRRF
            if (valoresOrig.ValorIr > 0)
            {
                result.trib.tribFed.vRetIRRF = valoresOrig.ValorIr.ToString("0.00").Replace(",", ".");
            }

            //
            // piscofins - Informações do tributos "PIS" e "COFINS"
            //

            string tpRetPisCofins = declaracaoOrig.Servico.tpRetPisCofins;

            // The switch on tpRetPisCofins sets three flags marking which of PIS, COFINS and CSLL
            // are withheld. Codes "0" and "2", and any code not listed, leave all three false,
            // because the switch has no default.
            decimal valorPis = valoresOrig.ValorPis;
            decimal valorCofins = valoresOrig.ValorCofins;
            decimal valorCsll = valoresOrig.ValorCsll;
            decimal basePis = valoresOrig.BasePis;
            decimal vRetCSLL = 0;

            bool piscofinsRetido = false;
            bool vCofinsRetido = false;
            bool vCsllRetido = false;

            // as regras estão sendo tratadas aqui
            // https://www.gov.br/nfse/pt-br/biblioteca/documentacao-tecnica/rtc/rejeicoes-da-concomitancia-do-fluxo-rtc/rtc_leiauteregrasvalidacao_v1-0_20-05-2025.pdf/view
            switch (tpRetPisCofins)
            {
                case "0": // 0 - Não retido
                case "2": // 2 - Retido pelo Tomador
                    break;


                // Codes "1" and "3" mark all three taxes as withheld, so PIS, COFINS and CSLL are
                // all summed into vRetCSLL below instead of being reported separately.
                case "1": // 1 - Retido
                case "3": // 3 - Retenção pelo Intermediario
                    piscofinsRetido = true;
                    vCofinsRetido = true;
                    vCsllRetido = true;
                    break;

                case "4": // 4 - Retém PIS e COFINS
                    piscofinsRetido = true;
                    vCofinsRetido = true;
                    break;

                case "5": // 5 - Retém somente o PIS
                    piscofinsRetido = true;
                    break;

                case "6": // 6 - Retém somente o COFINS
                    vCofinsRetido = true;
                    break;

                case "7": // 7 - Retém COFINS e CSLL
                    vCofinsRetido = true;
                    vCsllRetido = true;
                    break;

                case "8": // 8 – Retém CSLL
                    vCsllRetido = true;
                    break;

                case "9": // 9 - Retém PIS E CSLL (Se incidisse COFINS seria com o value 7)
                    piscofinsRetido = true;
                    vCsllRetido = true;
                    break;
            }

            // somente se tiver valor
            if (valorPis > 0 || valorCofins > 0 || valorCsll > 0)
            {
                // instancia o TCTribOutrosPisCofins
                var piscofins = new TCTribOutrosPisCofins();
                // CST para todos da declaração (GERAL)

                switch (complementoServicos[0].Servico.Valores.CSTPisCofins)
                {
                    // The CST comes from the first complementoServicos entry for every RPS. "00"
                    // to "09" map by name, and anything else, including null, becomes Item01. This
                    // block indexes entry 0, so it needs a non-empty array whenever PIS, COFINS or
                    // CSLL is positive.
                    case "00": piscofins.CST = TSTipoCST.Item00; break;
                    case "01": piscofins.CST = TSTipoCST.Item01; break;
                    case "02": piscofins.CST = TSTipoCST.Item02; break;
                    case "03": piscofins.CST = TSTipoCST.Item03; break;
                    case "04": piscofins.CST = TSTipoCST.Item04; break;
                    case "05": piscofins.CST = TSTipoCST.Item05; break;
                    case "06": piscofins.CST = TSTipoCST.Item06; break;
                    case "07": piscofins.CST = TSTipoCST.Item07; break;
                    case "08": piscofins.CST = TSTipoCST.Item08; break;
                    case "09": piscofins.CST = TSTipoCST.Item09; break;
                    default: piscofins.CST = TSTipoCST.Item01; break;
                }

                // tpRetPisCofins - Retenção de tributo PIS/COFINS
                piscofins.tpRetPisCofins = ConverteTpRetPisCofins(tpRetPisCofins);
                // A code that does not parse to a defined TSTipoRetPISCofins member throws
                // InvalidOperationException and aborts the conversion. This line is reached only
                // when PIS, COFINS or CSLL is positive, so an invalid code passes unnoticed when
                // all three are zero.
                piscofins.tpRetPisCofinsSpecified = true;

                //  Regras abaixo conforme documentação do portal
                // se tiver algum destes casos acima, soma os valores e joga no vRetCSLL
                
                // PIS
                if (piscofinsRetido)
                {   
                    // Withheld values are summed into vRetCSLL rather than written to vPis or
                    // vCofins. With code "4", PIS 6.50, COFINS 30.00 and CSLL 10.00, vRetCSLL
                    // becomes 36.50, and the CSLL is left out because its flag is false.
                    vRetCSLL    += valorPis;
                }
                else if (valorPis > 0)
                {
                    piscofins.vPis =    valorPis.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                }

                // COFINS
                if (vCofinsRetido)
                {
                    vRetCSLL        += valorCofins;
                }
                else if (valorCofins > 0)
                {
                    piscofins.vCofins = valorCofins.ToString("F2",System.Globalization.CultureInfo.InvariantCulture);
                }

                // CSLL (para nfse nacional RTC) - vRetCSLL
                if (vCsllRetido)
                {
                    // CSLL is added only when flagged as withheld. A CSLL that is not withheld is
                    // not written anywhere in the piscofins group.
                    vRetCSLL        += valorCsll;
                }

                if (vRetCSLL > 0)
                {
                    // vRetCSLL uses invariant "F2", so 36.5 becomes "36.50". The element stays
                    // unset when nothing was withheld.
                    result.trib.tribFed.vRetCSLL = vRetCSLL.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                }

                // vBCPisCofins
                if (vCofinsRetido && piscofinsRetido)
                {
                    // PIS / COFINS Retidos
                    piscofins.vPis = "0.00";
                    // When both PIS and COFINS are withheld (codes "1", "3" and "4"), the values
                    // and both rates are sent as "0.00", and the base is sent only when positive.
                    piscofins.vCofins = "0.00";
                    if (basePis > 0)
                    {
                        piscofins.vBCPisCofins = basePis.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    piscofins.pAliqPis      = "0.00";
                    piscofins.pAliqCofins   = "0.00";
                }
                else
                {
                    // nao retido - enviar dados
                    if (basePis > 0 && !(piscofinsRetido && vCofinsRetido))
                    {
                        // With partial or no withholding, the base is sent when positive. A rate
                        // is sent only for a tax that is not withheld and has both a positive
                        // value and a positive rate in the first complement entry. With code "5",
                        // a PIS rate is never sent, while a COFINS of 30 at rate 3 gives
                        // pAliqCofins "3.00".
                        piscofins.vBCPisCofins = basePis.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // aliquotas de PIS e COFINS
                    var aliquotaPis = complementoServicos[0].Servico.Valores.AliquotaPis; 
                    var aliquotaCofins = complementoServicos[0].Servico.Valores.AliquotaCofins;

                    // PIS nao retido: enviar aliquota do PIS
                    if (!piscofinsRetido && valorPis > 0 && aliquotaPis > 0)
                    {
                        piscofins.pAliqPis = aliquotaPis.ToString("F2",System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // COFINS nao retido: enviar aliquota do COFINS
                    if (!vCofinsRetido && valorCofins > 0 && aliquotaCofins > 0)
                    {
                        piscofins.pAliqCofins = aliquotaCofins.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                //Retorno
                result.trib.tribFed.piscofins = piscofins;
            }

            //////
            // Informações sobre os tributos incidentes sobre o serviço prestado nas esferas 
            // Federais, Estaduais e Municipais
            //////
            result.trib.totTrib = GerarTotTrib(declaracaoOrig);

            // The totals group is built by GerarTotTrib for every declaration, whether or not any
            // PIS/COFINS block was created.
            return result;
        }

        /// <summary>
        /// Tratamento para informações de valores da tributação sobre serviço - Modulo de totais de tributos
        /// </summary>
        /// <param name="declaracaoOrig"></param>
        /// <returns></returns>
        private TCTribTotal GerarTotTrib(nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig)
        {
            // Federal total = PIS + COFINS + INSS + IR + CSLL in invariant "0.00". For example
            // 6.50 + 30 + 0 + 15 + 10 gives "61.50". The municipal total is ValorIss and the state
            // total is always "0.00".
            var valoresOrig = declaracaoOrig.Servico.Valores;

            // Cria o objeto 
            var result = new TCTribTotal();

            // Modo valor
            var opcao1 = new TCTribTotalMonet()
            {
                vTotTribFed = (valoresOrig.ValorPis +
                                valoresOrig.ValorCofins +
                                valoresOrig.ValorInss +
                                valoresOrig.ValorIr +
                                valoresOrig.ValorCsll).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                                
                vTotTribEst = "0.00", // tributos estaduais não informados
                vTotTribMun = (valoresOrig.ValorIss).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
            };

            // Item carries only the monetary variant of the totals choice. No percentage form is
            // produced here.
            result.Item = opcao1;

            // Retorna resultado final
            return result;

        }

        /// <summary>
        /// Converte informações de descontos aplicados pelo prestador que afetam o valor final do serviço
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private TCVDescCondIncond ConverteDescontos(nfsetipos.tcValoresDeclaracaoServico orig)
        {
            // Uses ToString() without a format string, then swaps comma for dot, so the decimal
            // keeps its own scale. 12.5 gives "12.5" and 10.00 gives "10.00", with no forced
            // two-decimal padding.
            var result = new TCVDescCondIncond();

            if (orig.DescontoIncondicionado > 0)
            {
                result.vDescIncond = orig.DescontoIncondicionado.ToString().Replace(",", ".");                
            }

            if (orig.DescontoCondicionado > 0)
            {
                result.vDescCond = orig.DescontoCondicionado.ToString().Replace(",", ".");
            }

            return result;
        }

        private TCRTCInfoIBSCBS ConverteIBSCBS(nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao)
        {
            // Throws when the declaration or its IBSCBS group is missing. Coded fields are turned
            // into enums by parsing "Item" plus the code, so finNFSe "0" becomes Item0. An
            // unknown, empty or null code produces a name that is not a member, and Enum.Parse
            // throws ArgumentException.
            if (declaracao == null)
                throw new Exception("Declaração da prestação não informada.");

            if (declaracao.IBSCBS == null)
                throw new Exception("Informações de IBS/CBS são obrigatórias no RTC.");

            var result = new TCRTCInfoIBSCBS();

            var origem = declaracao.IBSCBS;

            //
            // finNFSe
            //
            result.finNFSe = (TSRTCFinNFSe)Enum.Parse(typeof(TSRTCFinNFSe), "Item" + origem.finNFSe);

            //
            // indFinal
            //
            result.indFinal = (TSRTCIndFinal)Enum.Parse(typeof(TSRTCIndFinal), "Item" + origem.indFinal);

            //
            // cIndOp
            //
            result.cIndOp = origem.cIndOp;

            //
            // tpOper
            //
            if (!string.IsNullOrEmpty(origem.tpOper))
            {
                // Optional codes are parsed only when non-empty, and their Specified flag is
                // raised so the serializer emits them. Left empty, both tpOper and tpEnteGov stay
                // out of the output.
                result.tpOper = (TSRTCTpOper)Enum.Parse(typeof(TSRTCTpOper), "Item" + origem.tpOper);
                result.tpOperSpecified = true;
            }

            //
            // gRefNFSe
            //
            if (origem.gRefNFSe != null &&
                origem.gRefNFSe.refNFSe != null)
            {
                // The NFS-e references are copied only when both the wrapper and its list exist.
                result.gRefNFSe = origem.gRefNFSe.refNFSe.ToArray();
            }

            //
            // tpEnteGov
            //
            if (!string.IsNullOrEmpty(origem.tpEnteGov))
            {
                result.tpEnteGov = (TSRTCTpEnteGov)Enum.Parse(typeof(TSRTCTpEnteGov), "Item" + origem.tpEnteGov);
                result.tpEnteGovSpecified = true;
            }

            //
            // indDest
            //
            result.indDest = (TSRTCIndDest)Enum.Parse(typeof(TSRTCIndDest), "Item" + origem.indDest);

            //
            // dest
            //
            if (result.indDest == TSRTCIndDest.Item1 && origem.dest != null)
            {
                // The destinatário group is built only for indDest Item1 with a dest present. With
                // any other indicator, a supplied dest is ignored.
                result.dest = ConverteRTCDest(origem);
            }

            //
            // imóvel
            //
            if (origem.imovel != null)
            {
                // Only the fiscal property registration is carried over from the property data.
                result.imovel = ConverteRTCImovel(origem.imovel);
            }

            //
            // valores
            //
            if (origem.valores == null)
                throw new Exception("Grupo de valores IBS/CBS é obrigatório no RTC.");

            // The values group is checked here and again inside ConverteRTCValoresIBSCBS. A
            // missing group fails with the message above.
            result.valores = ConverteRTCValoresIBSCBS(origem);

            return result;
        }

        //
        // DESTINATÁRIO
        //
        private TCRTCInfoDest ConverteRTCDest(nfsetipos.tcIBSCBS origem)
        {
            // Validates the document strictly: exactly 11 characters is CPF, exactly 14 is CNPJ,
            // and any other length throws. No punctuation is stripped, so "12.345.678/0001-99" (18
            // characters) is rejected. An empty string skips the check and is copied with the
            // default ItemElementName.
            if (origem == null || origem.dest == null)
                throw new Exception("Destinatário IBS/CBS não informado.");

            var result = new TCRTCInfoDest();
            
            if (origem.dest.Item == null) throw new Exception("Documento inválido no dest IBS/CBS");

            /* INICIO CPF / CNPJ */

            string doc = origem.dest.Item;

            if (!string.IsNullOrEmpty(doc))
            {
                if (doc.Length == 11)
                    {
                        result.ItemElementName = ItemChoiceType8.CPF;
                    }
                else 
                    {
                        if (doc.Length == 14)
                        {
                            result.ItemElementName = ItemChoiceType8.CNPJ;
                        }
                        else
                        {
                            throw new Exception("Documento inválido no dest IBS/CBS");
                        }
                    }
            }

            /* FINAL CPF / CNPJ */
            result.Item = origem.dest.Item;
            result.xNome = origem.dest.xNome;

            // Endereço
            if (origem.dest.end != null)
            {
                // Any address choice other than enderExt is cast as a national address, so the
                // choice flag and the actual object type must agree or the cast throws
                // InvalidCastException.
                result.end = new TCEndereco
                {
                    xLgr = origem.dest.end.xLgr,
                    nro = origem.dest.end.nro,
                    xCpl = origem.dest.end.xCpl,
                    xBairro = origem.dest.end.xBairro
                };

                if (origem.dest.end.ItemElementName ==
                    nfsetipos.tcEndChoice.enderExt)
                {
                    var ext = (nfsetipos.tcEndExt)origem.dest.end.Item;

                    result.end.Item = new TCEnderExt
                    {
                        cPais = ext.cPais,
                        cEndPost = ext.cEndPost,
                        xCidade = ext.xCidade,
                        xEstProvReg = ext.xEstProvReg
                    };
                }
                else
                {
                    var nac = (nfsetipos.tcEndNac)origem.dest.end.Item;

                    // The CEP is left-padded to 8 digits, so "1234567" becomes "01234567".
                    result.end.Item = new TCEnderNac
                    {
                        cMun = nac.cMun,
                        CEP = nac.CEP.PadLeft(8, '0') // como é obrigatorio segundo regras do RTC
                    };
                }
            }

            result.fone = origem.dest.fone;
            result.email = origem.dest.email;

            return result;
        }

        //
        // IMÓVEL
        //
        private TCRTCInfoImovel ConverteRTCImovel(nfsetipos.tcImovel origem)
        {
            if (origem == null) return null;

            return new TCRTCInfoImovel
            {
                inscImobFisc = origem.inscImobFisc
            };
        }

        //
        // VALORES IBS CBS
        //
        private TCRTCInfoValoresIBSCBS ConverteRTCValoresIBSCBS(nfsetipos.tcIBSCBS origem)
        {
            // Each reimbursement document is mapped by its choice flag: nDFeNac, nDocFiscalOutro,
            // or else treated as tcDocOutro. The DFe key type is parsed with the "Item" plus code
            // convention, so an unknown code throws.
            if (origem == null || origem.valores == null)
                throw new Exception("Valores IBS/CBS não informados.");

            var result =
                new TCRTCInfoValoresIBSCBS();

            //
            // REE/REPRES/RES
            // 
            if (origem.valores.gReeRepRes != null &&
                origem.valores.gReeRepRes.documentos != null)
            {
                var lista =
                    new List<TCRTCListaDoc>();

                foreach (var doc in origem.valores.gReeRepRes.documentos)
                {
                    var item =
                        new TCRTCListaDoc();

                    if (doc.ItemElementName == nfsetipos.tcDocumentosChoiceType.nDFeNac)
                    {
                        var dfe =
                            (nfsetipos.tcDFeNacional)doc.Item;

                        item.Item = new TCRTCListaDocDFe
                        {
                            tipoChaveDFe =
                                (TSRTCTipoChaveDFe)
                                Enum.Parse(
                                    typeof(TSRTCTipoChaveDFe),
                                    "Item" + dfe.tipoChaveDFe),

                            xTipoChaveDFe =
                                dfe.xTipoChaveDFe,

                            chaveDFe =
                                dfe.chaveDFe
                        };
                    }
                    else if (doc.ItemElementName == nfsetipos.tcDocumentosChoiceType.nDocFiscalOutro)
                    {
                        var outro =
                            (nfsetipos.tcDocFiscalOutro)doc.Item;

                        item.Item = new TCRTCListaDocFiscalOutro
                        {
                            cMunDocFiscal = outro.cMunDocFiscal,
                            nDocFiscal = outro.nDocFiscal,
                            xDocFiscal = outro.xDocFiscal
                        };
                    }
                    else
                    {
                        var docOutro =
                            (nfsetipos.tcDocOutro)doc.Item;

                        item.Item = new TCRTCListaDocOutro
                        {
                            nDoc = docOutro.nDoc,
                            xDoc = docOutro.xDoc
                        };
                    }

                    // The supplier is copied without a null check, so every document must carry
                    // fornec. The dates are copied as they are.
                    item.fornec =
                        new TCRTCListaDocFornec
                        {
                            Item = doc.fornec.Item,
                            xNome = doc.fornec.xNome
                        };

                    item.dtEmiDoc =
                        doc.dtEmiDoc;

                    item.dtCompDoc =
                        doc.dtCompDoc;

                    item.tpReeRepRes =
                        (TSRTCTpReeRepRes)
                        Enum.Parse(
                            typeof(TSRTCTpReeRepRes),
                            "Item" + doc.tpReeRepRes);

                    item.xTpReeRepRes =
                        doc.xTpReeRepRes;

                    // The amount uses invariant "F2", so 1234.5 becomes "1234.50" whatever the
                    // machine culture.
                    item.vlrReeRepRes =
                        doc.vlrReeRepRes.ToString("F2",System.Globalization.CultureInfo.InvariantCulture);

                    lista.Add(item);
                }

                result.gReeRepRes =
                    lista.ToArray();
            }

            //
            // GIBS CBS
            //
            if (origem.valores.trib != null &&
                origem.valores.trib.gIBSCBS != null)
            {
                // CST and cClassTrib are copied directly. gTribRegular and gDif are built only
                // when present in the source, and the deferral percentages use invariant "F2", so
                // 12.3 becomes "12.30".
                var gIBSCBS =
                    origem.valores.trib.gIBSCBS;

                result.trib =
                    new TCRTCInfoTributosIBSCBS
                    {
                        gIBSCBS =
                            new TCRTCInfoTributosSitClas
                            {
                                CST =
                                    gIBSCBS.CST,

                                cClassTrib =
                                    gIBSCBS.cClassTrib,

                                gTribRegular =
                                    gIBSCBS.gTribRegular == null
                                        ? null
                                        : new TCRTCInfoTributosTribRegular
                                        {
                                            CSTReg =
                                                gIBSCBS.gTribRegular.CSTReg,

                                            cClassTribReg =
                                                gIBSCBS.gTribRegular.cClassTribReg
                                        },

                                gDif =
                                    gIBSCBS.gDif == null
                                        ? null
                                        : new TCRTCInfoTributosDif
                                        {
                                            pDifUF =
                                                gIBSCBS.gDif.pDifUF.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),

                                            pDifMun =
                                                gIBSCBS.gDif.pDifMun.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),

                                            pDifCBS =
                                                gIBSCBS.gDif.pDifCBS.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
                                        },

                                cCredPres =
                                    gIBSCBS.cCredPres
                            }
                    };
            }

            return result;
        }

        /// <summary>
        /// Converte informações para o envio de dados no padrão da prefeitura
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private GerarNfseEnvio ConverteGerarNfseEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig, nfsetipos.tcComplementoServico[] complementoServicos)
        {
            // Lote original vindo do Beltaro
            var lote = orig.EnviarLoteRpsEnvio.LoteRps;

            // Primeiro RPS do lote
            var declaracaoOrig =
                lote.ListaRps[0].InfDeclaracaoPrestacaoServico;

            // Envio para NFS-e Nacional / RTC
            var result = new GerarNfseEnvio();

            // Builds one DPS from the first RPS of the lot only, so any other RPS is ignored.
            // Unlike the lot path, this DPS keeps the RPS series and municipality even outside
            // production. The Id uses the lot's CPF/CNPJ with the same padding layout as
            // ConverteEnviarLoteDps. The tomador may be null here, while the lot path throws.
            result.DPS = new SyraLor_xsd_v01_01.TCDPS
            {
                versao = "1.01",

                infDPS = new SyraLor_xsd_v01_01.TCInfDPS
                {
                    tpAmb = orig.Ambiente == "p" ? TSTipoAmbiente.Item1 : TSTipoAmbiente.Item2,

                    nDPS = declaracaoOrig.Rps.IdentificacaoRps.Numero,

                    serie = declaracaoOrig.Rps.IdentificacaoRps.Serie,

                    tpEmit = TSEmitenteDPS.Item1,

                    dhEmi = declaracaoOrig.Rps.DataEmissao
                        .ToString("yyyy-MM-ddTHH:mm:ss") + DateTime.Now.ToString("zzz"),

                    dCompet = declaracaoOrig.Competencia
                        .ToString("yyyy-MM-dd"),

                    verAplic = "1.0",

                    cLocEmi = declaracaoOrig.Servico.CodigoMunicipio.ToString(),

                    prest = MapearPrestador(lote),

                    toma = MapearTomador(declaracaoOrig),

                    interm = declaracaoOrig.Intermediario != null
                        ? MapearIntermediario(declaracaoOrig)
                        : null,

                    serv = MapearServico(declaracaoOrig),

                    IBSCBS = MapearIbsCbs(declaracaoOrig),

                    Id = "DPS" + declaracaoOrig.Servico.CodigoMunicipio.ToString() + (lote.CpfCnpj.Item.Length > 11 ? "2" : "1") + lote.CpfCnpj.Item.PadLeft(14, '0') +
                         declaracaoOrig.Rps.IdentificacaoRps.Serie.PadLeft(5, '0') + declaracaoOrig.Rps.IdentificacaoRps.Numero.PadLeft(15, '0'),
                }
            };

            // valores is assigned after the initializer because it needs tpEmit from the object
            // just built. That value is Item1, which clears vReceb.
            TSEmitenteDPS tpEmit = result.DPS.infDPS.tpEmit;
            result.DPS.infDPS.valores = MapearValores(tpEmit, declaracaoOrig, complementoServicos);

            return result;
        }

        //
        // PRESTADOR
        //
        private TCInfoPrestador MapearPrestador(nfsetipos.tcLoteRps lote)
        {
            // No tax regime is set on this prestador, unlike the lot path. More than 11 characters
            // in the document means CNPJ, otherwise CPF.
            var prestador = new TCInfoPrestador
            {
                IM = lote.InscricaoMunicipal
            };

            if (lote.CpfCnpj.Item.Length > 11)
            {
                prestador.Item = lote.CpfCnpj.Item;
                prestador.ItemElementName = ItemChoiceType1.CNPJ;
            }
            else
            {
                prestador.Item = lote.CpfCnpj.Item;
                prestador.ItemElementName = ItemChoiceType1.CPF;
            }

            return prestador;
        }

        //
        // TOMADOR
        //
        private TCInfoPessoa MapearTomador(nfsetipos.tcInfDeclaracaoPrestacaoServico inf)
        {
            // A missing declaration or tomador gives null instead of an exception. The document
            // type follows the source choice flag (cnpj or cpf) rather than its length, and any
            // other flag leaves Item unset.
            if (inf == null) return null;
            if (inf.Tomador == null) return null;

            var origem = inf.Tomador;

            var result =
                new TCInfoPessoa
                {
                    xNome = origem.RazaoSocial
                };

            //
            // IM
            //
            if (origem.IdentificacaoTomador != null)
            {
                result.IM =
                    origem.IdentificacaoTomador.InscricaoMunicipal;
            }

            //
            // Documento tomador
            //
            if (origem.IdentificacaoTomador != null &&
                origem.IdentificacaoTomador.CpfCnpj != null &&
                !string.IsNullOrWhiteSpace(origem.IdentificacaoTomador.CpfCnpj.Item))
            {
                var doc =
                    origem.IdentificacaoTomador.CpfCnpj;

                if (doc.ItemElementName ==
                    nfsetipos.ItemChoiceType.cnpj)
                {
                    result.Item = doc.Item;
                    result.ItemElementName =
                        ItemChoiceType2.CNPJ;
                }
                else if (doc.ItemElementName ==
                         nfsetipos.ItemChoiceType.cpf)
                {
                    result.Item = doc.Item;
                    result.ItemElementName =
                        ItemChoiceType2.CPF;
                }
            }

            //
            // Endereço
            //
            if (origem.Endereco != null)
            {
                result.end =
                    MapearEndereco(origem.Endereco);
            }

            //
            // Contato
            //
            if (origem.Contato != null)
            {
                result.fone =
                    origem.Contato.Telefone;

                result.email =
                    origem.Contato.Email;
            }

            return result;
        }

        private TCEndereco MapearEndereco(
            nfsetipos.tcEndereco origem)
        {
            // The street fields are copied first. The branch below then decides whether the
            // address is sent as foreign or national.
            if (origem == null) return null;

            var result =
                new TCEndereco
                {
                    xLgr = origem.Endereco,
                    nro = origem.Numero,
                    xCpl = origem.Complemento,
                    xBairro = origem.Bairro
                };

            // An address counts as foreign when Uf is "EX" or when a country code is specified and
            // differs from 1058. An unspecified country code with any other Uf is treated as
            // national.
            bool isExterior =
                origem.Uf == "EX" ||
                (origem.CodigoPaisSpecified &&
                 origem.CodigoPais != 1058);

            if (isExterior)
            {
                var ext =
                    new TCEnderExt();

                if (origem.CodigoPaisSpecified)
                {
                    // "D4" pads the country code to four digits, so 45 becomes "0045". The foreign
                    // branch fills only cPais.
                    ext.cPais =
                        origem.CodigoPais.ToString("D4");
                }

                result.Item = ext;
            }
            else
            {
                var nac =
                    new TCEnderNac();

                // cMun is written only when CodigoMunicipioSpecified is set, and the CEP is copied
                // as given without padding.
                if (origem.CodigoMunicipioSpecified)
                {
                    nac.cMun =
                        origem.CodigoMunicipio.ToString();
                }

                nac.CEP = origem.Cep;

                result.Item = nac;
            }

            return result;
        }

        //
        // INTERMEDIÁRIO
        //
        private TCInfoPessoa MapearIntermediario(
            nfsetipos.tcInfDeclaracaoPrestacaoServico inf)
        {
            // Any choice flag other than cnpj is sent as CPF. The IM line below reads
            // IdentificacaoIntermediario without a guard, so that object must be present.
            if (inf.Intermediario == null) return null;

            var origem = inf.Intermediario;

            var result =
                new TCInfoPessoa();

            if (origem.IdentificacaoIntermediario != null &&
                origem.IdentificacaoIntermediario.CpfCnpj != null)
            {
                if (origem.IdentificacaoIntermediario.CpfCnpj.ItemElementName ==
                    nfsetipos.ItemChoiceType.cnpj)
                {
                    result.Item =
                        origem.IdentificacaoIntermediario.CpfCnpj.Item;

                    result.ItemElementName =
                        ItemChoiceType2.CNPJ;
                }
                else
                {
                    result.Item =
                        origem.IdentificacaoIntermediario.CpfCnpj.Item;

                    result.ItemElementName =
                        ItemChoiceType2.CPF;
                }
            }

            result.IM =
                origem.IdentificacaoIntermediario.InscricaoMunicipal;

            result.xNome =
                origem.RazaoSocial;

            return result;
        }

        //
        // SERVIÇO
        //
        private TCServ MapearServico(
            nfsetipos.tcInfDeclaracaoPrestacaoServico inf)
        {
            // Unlike ConverteServico, this checks for a missing declaration or service first and
            // throws with its own messages. It then uses the same place-of-service and service
            // code converters.
            if (inf == null) throw new Exception("InfDeclaracaoPrestacaoServico não informado.");
            if (inf.Servico == null) throw new Exception("Objeto Serviço não informado.");

            var result = new SyraLor_xsd_v01_01.TCServ();

            // campos obrigatórios
            result.locPrest =   ConverteLocPrest(inf.Servico);
            result.cServ =      ConverteCServ(inf.Servico);

            return result;
        }

        /// <summary>
        /// Retorna informações de valores do serviço
        /// </summary>
        /// <param name="declaracaoOrig"></param>
        /// <returns></returns>
        private TCInfoValores MapearValores(TSEmitenteDPS tpEmit, 
                                            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig,
                                            nfsetipos.tcComplementoServico[] complementoServicos)
        {
            // A thin wrapper: it returns null for a missing declaration, otherwise delegates to
            // ConverteValoresTributacaoServico with the given tpEmit.
            if (declaracaoOrig == null) return null;

            var result = ConverteValoresTributacaoServico(tpEmit, declaracaoOrig, complementoServicos);

            return result;
        }

        /// <summary>
        /// Retorna informações IBS/CBS
        /// </summary>
        /// <param name="declaracaoOrig"></param>
        /// <returns></returns>
        private TCRTCInfoIBSCBS MapearIbsCbs(nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig)
        {
            // A thin wrapper: it returns null for a missing declaration, otherwise delegates to
            // ConverteIBSCBS and its exceptions.
            if (declaracaoOrig == null) return null;

            var result = ConverteIBSCBS(declaracaoOrig);
            
            return result;
        }

        /// <summary>
        /// Faz a conversao da consulta Nfse Por Rps
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            // Copies the prestador and the RPS number, series and type into the query shape. More
            // than 11 characters goes to Cnpj, otherwise Cpf, and the type is sent as its text
            // form.
            var result = new ConsultarNfseRpsEnvio();

            result.Pedido = new ConsultarNfseRpsEnvioPedido();
            result.Pedido.Prestador = new ConsultarNfseRpsEnvioPedidoPrestador();
            result.Pedido.Prestador.CpfCnpj = new ConsultarNfseRpsEnvioPedidoPrestadorCpfCnpj();

            if (orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item.Length > 11)
                result.Pedido.Prestador.CpfCnpj.Cnpj = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            else
                result.Pedido.Prestador.CpfCnpj.Cpf = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;

            result.Pedido.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            result.Pedido.IdentificacaoRps = new ConsultarNfseRpsEnvioPedidoIdentificacaoRps();
            result.Pedido.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            result.Pedido.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            result.Pedido.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo.ToString();

            return result;
        }

        /// <summary>
        /// Converte NFSE por faixa
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            // Copies the prestador, the first and last NFS-e numbers and the page. The page can be
            // null, as the lot fallback sends it.
            var result = new ConsultarNfseFaixaEnvio();

            result.Pedido = new ConsultarNfseFaixaEnvioPedido();
            result.Pedido.Prestador = new ConsultarNfseFaixaEnvioPedidoPrestador();
            result.Pedido.Prestador.CpfCnpj = new ConsultarNfseFaixaEnvioPedidoPrestadorCpfCnpj();

            if (orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item.Length > 11)
                result.Pedido.Prestador.CpfCnpj.Cnpj = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            else
                result.Pedido.Prestador.CpfCnpj.Cpf = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;

            result.Pedido.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            result.Pedido.Faixa = new ConsultarNfseFaixaEnvioPedidoFaixa();
            result.Pedido.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            result.Pedido.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            result.Pedido.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return result;
        }

        /// <summary>
        /// Converte cancelamento de nfse
        /// </summary>
        /// <param name="orig"></param>
        /// <returns></returns>
        private CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            // Copies the request Id, the NFS-e identification and the prestador document (more
            // than 11 characters is CNPJ). The cancellation code is always "2", whatever the host
            // sent.
            var result = new CancelarNfseEnvio();

            // cria objetos de cancelamento
            result.Pedido = new CancelarNfseEnvioPedido();
            result.Pedido.InfPedidoCancelamento = new CancelarNfseEnvioPedidoInfPedidoCancelamento();
            result.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfse();
            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfseCpfCnpj();

            // Trata se é CNPJ ou CPF
            if (orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item.Length > 11)
                result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            else
                result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Cpf = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;

            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString();
            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            result.Pedido.InfPedidoCancelamento.CodigoCancelamento = "2";

            // Ajusta o numero de acordo com a configuração do cliente
            long numero = 0;
            // "formataNumero" must equal "sim" exactly, with no trimming or case folding. With it,
            // FormataNumero drops the first four characters of numbers longer than 9, so
            // "1234567890" becomes "567890".
            if (Funcoes.FunGenericas.BuscaComplementosConfigurador(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "formataNumero") == "sim")
                numero = long.Parse(FormataNumero(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero));
            else
                numero = long.Parse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);

            // The long round trip strips leading zeros, so "000123" goes out as "123". Non-numeric
            // text throws FormatException, and a value beyond the long range throws
            // OverflowException.
            result.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero.ToString();

            return result;
        }

        /// <summary>
        /// Faz o envelopamento para que chegue ao formato que o Beltaro espera receber
        /// </summary>
        /// <param name="respPrefeitura"></param>
        /// <param name="cnpj"></param>
        /// <returns></returns>
        private string MontaCompNfse(string respPrefeitura, string cnpj)
        {
            // Obtem informações da nfse na resposta da prefeitura
            var xmlNfse =           new XmlDocument { XmlResolver = null };
            // Builds one CompNfse fragment from a single portal response. Every [0] read below
            // needs its node to exist; a missing one throws to the caller's catch.
            xmlNfse.LoadXml(respPrefeitura);

            var nodeNumero =        xmlNfse.GetElementsByTagName("Numero", "*");
            var nodeVerifica =      xmlNfse.GetElementsByTagName("CodigoVerificacao", "*");
            // IdentificacaoRps and DataEmissao are matched by exact qualified name, without the
            // namespace wildcard used for Numero, so prefixed elements would not match. The first
            // DataEmissao in document order is the one used.
            var nodeIdentifica =    xmlNfse.GetElementsByTagName("IdentificacaoRps");

            var nodeDtEmissao =     xmlNfse.GetElementsByTagName("DataEmissao");
            var nodeOptSimpNac =    xmlNfse.GetElementsByTagName("OptanteSimplesNacional", "*");

            string nfNumero     = nodeIdentifica[0].ChildNodes[0].InnerText;
            string nfSerie      = nodeIdentifica[0].ChildNodes[1].InnerText;
            string nfTipo       = nodeIdentifica[0].ChildNodes[2].InnerText;
            // The RPS type read from the response is replaced by "1", so every fragment reports
            // type 1.
            nfTipo              = "1";

            string nfDtEmissao  = nodeDtEmissao[0].InnerText;
            // The NFS-e number is passed through VerificaNumeroNfseParam together with the
            // prestador CNPJ before it is written.
            string nfNumeroNFSe = Funcoes.FunGenericas.VerificaNumeroNfseParam(cnpj,nodeNumero[0].InnerText);
            
            // RTC deve ser sempre normal
            string nfxRegime    = "2";

            // A date without a time gets "T00:00:00". That one value then fills the NFS-e
            // DataEmissao, the RPS DataEmissao and Competencia.
            if (nfDtEmissao.Length < 12) nfDtEmissao += "T00:00:00";

            var retorno = "<CompNfse><Nfse><InfNfse><Numero>" + nfNumeroNFSe +
                            "</Numero><CodigoVerificacao>" + nodeVerifica[0].InnerText + "</CodigoVerificacao><DataEmissao>" + 
                            nfDtEmissao + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + 
                            nfNumero +"</Numero><Serie>"+ nfSerie +"</Serie><Tipo>"+ nfTipo +"</Tipo></IdentificacaoRps><DataEmissao>"+ nfDtEmissao +"</DataEmissao> <Status>1</Status></Rps><Competencia>" + 
                            nfDtEmissao + "</Competencia>";

            // OptanteSimplesNacional "0" in the response becomes "2". Any other value, or a
            // missing element, becomes "1".
            string nfOptSimpNac = "1";
            if (nodeOptSimpNac != null && nodeOptSimpNac.Count > 0)
            {
                if (nodeOptSimpNac[0].InnerText == "0") {
                    nfOptSimpNac = "2";
                }
            }

            retorno += "<OptanteSimplesNacional>" + nfOptSimpNac + "</OptanteSimplesNacional>";

            // IncentivoFiscal is always written as "2", taken from nfxRegime.
            retorno += "<IncentivoFiscal>" + nfxRegime + "</IncentivoFiscal>";

            retorno += "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

            return retorno;
        }

        /// <summary>
        /// Converte para XML no padrão da prefeitura a consulta por Rps
        /// </summary>
        /// <param name="xmlRetorno"></param>
        /// <returns></returns>
        private string ConverteConsultarNfseRpsRespostaOrig(string xmlRetorno, nfsetipos.BeltaroConsultarNfseRpsEnvio envio)
        {
            // Any Numero in any namespace means success, and MontaCompNfse builds the body.
            // Otherwise each MensagemRetorno is copied, and an error list with no entries produces
            // an empty ListaMensagemRetorno.
            string resposta = "";

            try
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xmlRetorno);
                var listaNFSE = doc.GetElementsByTagName("Numero", "*");
                if (listaNFSE != null && listaNFSE.Count > 0)
                {
                    resposta =   "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                    "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                        MontaCompNfse(xmlRetorno,envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item) + 
                                    "</ConsultarNfseRpsResposta>";
                }
                else    // Quando temos nota em situação de ERRO
                {
                    // Error children are read by position (0 is Codigo, 1 is Mensagem, 2 is
                    // Correcao). Fewer than three children throws into the catch below, which
                    // returns a generic E99 without the original message.
                    var listaErros = doc.GetElementsByTagName("MensagemRetorno", "*");
                    string listaErrosBeltaro = "";

                    // percorre a lista de erros e monta a lista de erros em um unico XML
                    foreach (XmlNode nodeErro in listaErros)
                    {
                        // Preenche lista de erros
                        listaErrosBeltaro +=    "<MensagemRetorno>" +
                                            "<Codigo>"      + nodeErro.ChildNodes.Item(0).InnerXml +
                                            "</Codigo>" +
                                            "<Mensagem>"    + nodeErro.ChildNodes.Item(1).InnerXml + 
                                            "</Mensagem>" +
                                            "<Correcao>"    + nodeErro.ChildNodes.Item(2).InnerXml +  
                                            "</Correcao>" +
                                            "</MensagemRetorno>";
                    }

                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                       "<ListaMensagemRetorno>" + listaErrosBeltaro + "</ListaMensagemRetorno>" +
                                    "</ConsultarNfseRpsResposta>";
                }
            }
            catch
            {
                // Only a fixed line is logged and the exception detail is dropped. The caller
                // receives the generic E99 envelope.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                     "<ListaMensagemRetorno>" +
                                        "<MensagemRetorno>" +
                                            "<Codigo>E99</Codigo>" +
                                            "<Mensagem>Erro de exceção no plugin</Mensagem>" +
                                            "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                                        "</MensagemRetorno>" +
                                     "</ListaMensagemRetorno>" +
                                 "</ConsultarNfseRpsResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Converte para XML no padrão da prefeitura a consulta por Numero de nota
        /// </summary>
        /// <param name="xmlRetorno"></param>
        /// <returns></returns>
        private string ConverteConsultarNfseFaixaRespostaOrig(string xmlRetorno, nfsetipos.BeltaroConsultarNfseEnvio envio)
        {
            // Same structure as the RPS query converter, but a success wraps the
            // MontaListaCompNfse output in ListaNfse inside a ConsultarNfseFaixaResposta.
            string resposta = "";

            try
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xmlRetorno);
                var listaNFSE = doc.GetElementsByTagName("Numero", "*");
                if (listaNFSE != null && listaNFSE.Count > 0)
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                            "<ListaNfse>" + MontaListaCompNfse(xmlRetorno, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item) + "</ListaNfse>" +
                            "</ConsultarNfseFaixaResposta>";
                }
                else
                {
                    // Reads error children by position, as in
                    // ConverteConsultarNfseRpsRespostaOrig. A short MensagemRetorno throws into
                    // the catch and yields the generic E99 envelope.
                    var listaErros = doc.GetElementsByTagName("MensagemRetorno", "*");
                    string listaErrosBeltaro = "";

                    foreach (XmlNode nodeErro in listaErros)
                    {
                        // Preenche lista de erros
                        listaErrosBeltaro += "<MensagemRetorno>" +
                                            "<Codigo>" + nodeErro.ChildNodes.Item(0).InnerXml + "</Codigo>" +
                                            "<Mensagem>" + nodeErro.ChildNodes.Item(1).InnerXml + "</Mensagem>" +
                                            "<Correcao>" + nodeErro.ChildNodes.Item(2).InnerXml + "</Correcao>" +
                                            "</MensagemRetorno>";
                    }

                    // Envelope a resposta para que fique de acordo com o que Beltaro espera receber
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>"
                                + listaErrosBeltaro + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                }
            }
            catch
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                                       "<MensagemRetorno>" +
                                            "<Codigo>E99</Codigo>" +
                                            "<Mensagem>Erro de exceção no plugin</Mensagem>" +
                                            "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                                       "</MensagemRetorno>" +
                                   "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Transmite para a prefeitura
        /// </summary>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="operacao"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml)
        {
            // Utilização de Namespace 'nfse' no corpo do SOAP Envelope é obrigatória na NFSe RTC
            string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://www.sped.fazenda.gov.br/nfse\"><soapenv:Header/><soapenv:Body>" +
                        "<nfse:" + operacao + ">" +
                        "<nfseCabecMsg>" + CABECALHO + "</nfseCabecMsg>" +
                        "<nfseDadosMsg>" + xml + "</nfseDadosMsg>" +
                        "</nfse:" + operacao + ">" +
                       "</soapenv:Body></soapenv:Envelope>";

            // The envelope holds one element named after the operation in the nfse namespace, with
            // the fixed header in nfseCabecMsg and the caller's XML inserted raw into
            // nfseDadosMsg. Any text in xml that is not well-formed breaks the envelope.
            nfsecomum.Log.WriteLine("URL DO SOAP: " + url);
            nfsecomum.Log.WriteLine("SOAPAction: http://www.sped.fazenda.gov.br/nfse/" + operacao);
            nfsecomum.Log.WriteLine("SOAP Enviado\r\n" + soap);

            // Neste trecho do código é tratada a conexão com o SSL e o envio dos dados.
            ServicePointManager.Expect100Continue = false;
            // ServicePointManager is process-wide, so these two settings also apply to every other
            // HTTP call in the process. Only TLS 1.2 is offered, and Expect100Continue false sends
            // the body without waiting for a 100 reply.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // The client certificate is attached only for URLs that start with "https"; plain http
            // requests go without it.
            if (url.StartsWith("https"))
            {
                request.ClientCertificates.Add(certificado);
            }

            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAPAction is the national namespace URI followed by "/" and the operation, for
            // example ending in /ConsultarLoteDps. The server uses it to route the call.
            request.Headers.Add("SOAPAction", "http://www.sped.fazenda.gov.br/nfse/" + operacao);

            // Removendo BOM do envelope SOAP
            UTF8Encoding encoding = new UTF8Encoding(false);
            // ContentLength is the UTF-8 byte count, not the string length. An accented character
            // such as "ç" counts as two bytes, so using soap.Length would cut the body short.
            byte[] data = encoding.GetBytes(soap);

            request.ContentLength = data.Length;

            // Writing the body happens outside the try, so connection or TLS failures while
            // opening the request stream propagate straight to the caller.
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }            

            try
            {
                // A successful response is read to the end as text. StreamReader detects UTF-8 by
                // default unless a byte order mark indicates otherwise.
                using (WebResponse resposta = request.GetResponse())
                {
                    using (var reader = new StreamReader(resposta.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // Aqui interceptamos os erros HTTP 400, 500, etc
                if (ex.Response != null)
                {
                    // HTTP error statuses such as 400 or 500 still return their body after logging
                    // it, so callers get fault XML like a normal reply. Without any response the
                    // WebException is rethrown.
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        var responseText = reader.ReadToEnd();

                        nfsecomum.Log.WriteLine("ERRO SOAP:\r\n" + responseText);

                        // Retorna o erro completo
                        return responseText;
                    }
                }
                else
                {
                    // Falha de rede ou Servidor fora do ar
                    throw;
                }
            }
        }

        /// <summary>
        /// Tratamento para numero: com mais de 9 digitos remove os 4 primeiros
        /// </summary>
        /// <param name="psnumero"></param>
        /// <returns></returns>
        private string FormataNumero(string psnumero)
        {
            // Numbers longer than 9 characters lose their first four characters, so "1234567890"
            // becomes "567890". Nine or fewer characters pass unchanged.
            if (psnumero.Length > 9)
            {
                return psnumero.Substring(4);
            }
            else
            {
                return psnumero;
            }
        }

        /// <summary>
        /// Remove lixo do XML gerado pelo portal de consulta de lote para ficar no padrão de envio do Beltaro
        /// </summary>
        /// <param name="xmlRetorno"></param>
        /// <param name="envio"></param>
        /// <returns></returns>
        private string ConverteConsultarLoteRpsRespostaOrig(string xmlRetorno, nfsetipos.BeltaroConsultarLoteRpsEnvio envio)
        {
            // Any CompNfse in any namespace means success: Situacao 4 with ListaNfse built by
            // MontaListaCompNfse. Otherwise the error messages are copied into a Situacao 3
            // envelope, and a parsing exception gives Situacao 1.
            string resposta = "";

            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xmlRetorno);
                
                var listaNFSE = doc.GetElementsByTagName("CompNfse", "*");
                if (listaNFSE != null && listaNFSE.Count > 0)
                {
                    var montaCompNfse = MontaListaCompNfse(xmlRetorno, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);

                    // Envelope a resposta para que fique de acordo com o que Beltaro espera receber
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                    "<Situacao>4</Situacao>" +
                                    "<ListaNfse>" + montaCompNfse + "</ListaNfse>" + 
                                "</ConsultarLoteRpsResposta>";
                }
                else     // Quando temos nota em situação de ERRO
                {
                    // obtem a lista de retornos
                    var listaErros =            doc.GetElementsByTagName("MensagemRetorno", "*");
                    string listaErrosBeltaro =     "";

                    // percorre a lista de erros e monta a lista de erros em um unico XML
                    foreach (XmlNode nodeErro in listaErros)
                    {
                        // Preenche lista de erros
                        string codigo =             nodeErro["Codigo"]      != null ? nodeErro["Codigo"].InnerXml   : "";
                        // The name indexer returns the first child element with that exact
                        // qualified name. A prefixed or missing child gives an empty string here
                        // instead of an exception.
                        string mensagem =           nodeErro["Mensagem"]    != null ? nodeErro["Mensagem"].InnerXml : "";
                        string correcao =           nodeErro["Correcao"]    != null ? nodeErro["Correcao"].InnerXml : "";

                        listaErrosBeltaro += "<MensagemRetorno><Codigo>" + codigo + "</Codigo>" +
                                            "<Mensagem>" + mensagem + "</Mensagem>" +
                                            "<Correcao>" + correcao + "</Correcao>" +
                                            "</MensagemRetorno>";
                    }

                    // verifica se a lista de erros veio vazia do portal, caso positivo montar uma string default de erro
                    if (string.IsNullOrEmpty(listaErrosBeltaro))
                    {
                        // When the portal sent no MensagemRetorno at all, a default E99 entry is
                        // inserted so the error envelope never comes back with an empty list.
                        listaErrosBeltaro =    "<MensagemRetorno><Codigo>E99</Codigo>" +
                                            "<Mensagem>Erro não identificado</Mensagem>" +
                                            "<Correcao>Verificar XML de retorno</Correcao>" +
                                            "</MensagemRetorno>";
                    }

                    // Envelope a resposta para que fique de acordo com o que Beltaro espera receber
                    resposta =  "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                    "<Situacao>3</Situacao>" +
                                    "<ListaMensagemRetorno>" + 
                                        listaErrosBeltaro + 
                                    "</ListaMensagemRetorno>" +        
                                "</ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                // Unlike the other converters' catches, this one puts the exception message into
                // Correcao, so the host sees the cause.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao>" +
                        "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>" +
                        "<Mensagem>Erro de exceção no plugin</Mensagem>" +
                        "<Correcao>" + e.Message + "</Correcao>" +
                        "</MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Descompacta dados em GZip e retorna o texto em UTF-8
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string Unzip(byte[] bytes)
        {
            // Decompresses a GZip byte array fully into memory and decodes the result as UTF-8.
            // Corrupt input throws from the GZipStream copy.
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    gs.CopyTo(mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        /// <summary>
        /// Converter tipo de retencao PIS/COFINS
        /// </summary>
        /// <param name="codigoStr"></param>
        /// <returns></returns>
        public static TSTipoRetPISCofins ConverteTpRetPisCofins(string codigoStr)
        {
            // Enum.TryParse accepts a member name or a numeric string, and IsDefined then rejects
            // numbers that are not declared members. Either failure throws
            // InvalidOperationException naming the rejected code.
            bool validarPiscofins = Enum.TryParse<TSTipoRetPISCofins>(codigoStr, out var TSTipoRetPisCofinsResult);
            bool checkEnum = Enum.IsDefined(typeof(TSTipoRetPISCofins), TSTipoRetPisCofinsResult);
            if (!validarPiscofins || !checkEnum)
                throw new InvalidOperationException($"[ConverteTSTipoRetPISCofins] erro ao converter o {codigoStr} em TSTipoRetPISCofins");

            return TSTipoRetPisCofinsResult;
        }

        public static bool ValidaCampotpRetPisCofins(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, ref string resposta)
        {
            // Only the first RPS of the lot is checked. A null or empty tpRetPisCofins sets
            // resposta to the error envelope and returns false. A whitespace value passes, and on
            // success resposta is left untouched.
            nfsetipos.EnviarLoteRpsEnvio nfseEnvio = envio.EnviarLoteRpsEnvio;
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig = nfseEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;

            // Retorna mensagem de erro caso o campo tpRetPisCofins não seja informado
            if (string.IsNullOrEmpty(declaracaoOrig.Servico.tpRetPisCofins))
            {
                resposta = RetornoErrotpRetPisCofins();
                return false;
            }

            return true;
        }

        public static string RetornoErrotpRetPisCofins()
        {
            // Builds the fixed error reply in EnviarLoteRpsResposta form, one element per line,
            // with code E99 and no Situacao element.
            return "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n" +
                   "<ListaMensagemRetorno>\n" +
                   "<MensagemRetorno>\n" +
                   "<Codigo>E99</Codigo>\n" +
                   "<Mensagem>O campo obrigatório [ tpRetPisCofins ] não foi informado no XML enviado pelo BeltaroDMS ou está vazio!</Mensagem>\n" +
                   "<Correcao>Verifique os dados de envio, realize acerto ou atualização no BeltaroDMS para que seja enviado o campo obrigatório [ tpRetPisCofins ]</Correcao>\n" +
                   "</MensagemRetorno>\n" +
                   "</ListaMensagemRetorno>\n" +
                   "</EnviarLoteRpsResposta>";
        }
    }
}

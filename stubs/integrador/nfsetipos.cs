// Substituto da biblioteca nfsetipos do integrador: os envios que o integrador entrega ao plugin,
// lidos do XML do ERP, só com os membros que o plugin usa.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class BeltaroEnviarLoteRpsEnvio
    {
        public string Ambiente;
        public tcComplementoLote ComplementoLote;
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoServico[] ComplementoServicos;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public string Ambiente;
        public tcCredenciais Credenciais;
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class BeltaroConsultarNfseEnvio
    {
        public string Ambiente;
        public tcCredenciais Credenciais;
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public string Pagina;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    public class tcCredenciais
    {
        public string Usuario;
        public string Senha;
    }

    public enum ItemChoiceType
    {
        [XmlEnum("Cnpj")] cnpj,
        [XmlEnum("Cpf")] cpf
    }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public int Tipo;
    }

    public class tcLoteRps
    {
        public string Id;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        public int RegimeEspecialTributacao;
        public int OptanteSimplesNacional;
        public tcIBSCBS IBSCBS;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        public tcIdentificacaoRps RpsSubstituido;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public int IssRetido;
        public string ItemListaServico;
        public string CodigoTributacaoMunicipio;
        public string CodigoNbs;
        public string Discriminacao;
        public int CodigoMunicipio;
        public int ExigibilidadeISS;
        public string tpRetPisCofins;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal ValorIss;
        public decimal Aliquota;
        public decimal BasePis;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcDadosIntermediario
    {
        public tcIdentificacaoIntermediario IdentificacaoIntermediario;
        public string RazaoSocial;
    }

    public class tcIdentificacaoIntermediario
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        [XmlIgnore] public bool CodigoMunicipioSpecified;
        public string Uf;
        public int CodigoPais;
        [XmlIgnore] public bool CodigoPaisSpecified;
        public string Cep;
    }

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcComplementoServico
    {
        public tcComplementoServicoServico Servico;
    }

    public class tcComplementoServicoServico
    {
        public tcComplementoServicoValores Valores;
    }

    public class tcComplementoServicoValores
    {
        public string CSTPisCofins;
        public decimal AliquotaPis;
        public decimal AliquotaCofins;
    }

    public class tcIBSCBS
    {
        public string finNFSe;
        public string indFinal;
        public string cIndOp;
        public string tpOper;
        public tcGRefNFSe gRefNFSe;
        public string tpEnteGov;
        public string indDest;
        public tcDest dest;
        public tcImovel imovel;
        public tcValoresIBSCBS valores;
    }

    public class tcGRefNFSe
    {
        public List<string> refNFSe;
    }

    public class tcDest
    {
        public string Item;
        public string xNome;
        public tcEnd end;
        public string fone;
        public string email;
    }

    public enum tcEndChoice
    {
        enderNac,
        enderExt
    }

    public class tcEnd
    {
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;

        [XmlIgnore]
        public tcEndChoice ItemElementName;

        [XmlElement("enderNac", typeof(tcEndNac))]
        [XmlElement("enderExt", typeof(tcEndExt))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;
    }

    public class tcEndExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    public class tcEndNac
    {
        public string cMun;
        public string CEP;
    }

    public class tcImovel
    {
        public string inscImobFisc;
    }

    public class tcValoresIBSCBS
    {
        public tcGReeRepRes gReeRepRes;
        public tcTribIBSCBS trib;
    }

    public class tcGReeRepRes
    {
        public tcDocumentos[] documentos;
    }

    public enum tcDocumentosChoiceType
    {
        nDFeNac,
        nDocFiscalOutro,
        nDocOutro
    }

    public class tcDocumentos
    {
        [XmlIgnore]
        public tcDocumentosChoiceType ItemElementName;

        [XmlElement("nDFeNac", typeof(tcDFeNacional))]
        [XmlElement("nDocFiscalOutro", typeof(tcDocFiscalOutro))]
        [XmlElement("nDocOutro", typeof(tcDocOutro))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        public tcFornec fornec;
        public string dtEmiDoc;
        public string dtCompDoc;
        public string tpReeRepRes;
        public string xTpReeRepRes;
        public decimal vlrReeRepRes;
    }

    public class tcFornec
    {
        public string Item;
        public string xNome;
    }

    public class tcDFeNacional
    {
        public string tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    public class tcDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    public class tcDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    public class tcTribIBSCBS
    {
        public tcGIBSCBS gIBSCBS;
    }

    public class tcGIBSCBS
    {
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public tcGTribRegular gTribRegular;
        public tcGDif gDif;
    }

    public class tcGTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    public class tcGDif
    {
        public decimal pDifUF;
        public decimal pDifMun;
        public decimal pDifCBS;
    }
}

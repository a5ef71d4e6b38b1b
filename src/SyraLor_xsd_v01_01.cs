// Classes do esquema do web service (NFS-e nacional, versão 1.01) no formato do xsd.exe,
// só com os membros que o plugin usa.
using System.Xml.Serialization;

namespace SyraLor_xsd_v01_01
{
    /// <summary>
    /// Root element for a lote query: XmlRoot places it in the sped namespace, and the provider and
    /// the Protocolo string are written as child elements in field order.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class ConsultarLoteDpsEnvio
    {
        public tcIdentificacaoPessoaEmpresaComIM Prestador;
        public string Protocolo;
    }

    /// <summary>
    /// Root element wrapping a single DPS, unlike EnviarLoteDpsEnvio, which wraps a list inside
    /// tcLoteDps.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class GerarNfseEnvio
    {
        public TCDPS DPS;
    }

    /// <summary>
    /// BeltaroEnviarLoteRps builds this root when the gerarNFSe complement is not sim, and
    /// transmits it as the EnviarLoteDps operation.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class EnviarLoteDpsEnvio
    {
        public tcLoteDps LoteDps;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class tcLoteDps
    {
        public string NumeroLote;
        public tcIdentificacaoPessoaEmpresaComIM Prestador;
        /// <summary>
        /// QuantidadeDps is plain text, and nothing in this class ties it to ListaDps.Length, so
        /// whoever fills the lote has to keep the two in step.
        /// </summary>
        public string QuantidadeDps;
        /// <summary>
        /// Serializes as a ListaDps wrapper with one DPS child per array item; because IsNullable
        /// is false, null entries are left out instead of being written as nil.
        /// </summary>
        [XmlArrayItem("DPS", IsNullable = false)]
        public TCDPS[] ListaDps;
        /// <summary>
        /// Id and versao become attributes of the lote element rather than child elements.
        /// </summary>
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class tcIdentificacaoPessoaEmpresaComIM
    {
        /// <summary>
        /// CNPJ/CPF choice: Item holds the number and ItemElementName picks the tag, so Item "123"
        /// with ItemElementName CPF is written as &lt;CPF&gt;123&lt;/CPF&gt;; on reading, the
        /// serializer sets ItemElementName from the tag it found.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// Not written as an element of its own; if never assigned it stays CNPJ, the first member,
        /// so a CPF placed in Item would go out under a CNPJ tag.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType14 ItemElementName;
        public string IM;
    }

    /// <summary>
    /// IncludeInSchema false keeps this enum out of the schema; it exists only to drive the choice
    /// above.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType14 { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCDPS
    {
        public TCInfDPS infDPS;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfDPS
    {
        /// <summary>
        /// Enums are value types with no Specified flag here, so tpAmb is always written; XmlEnum
        /// maps Item1 to "1" and Item2 to "2", and a new instance writes "1".
        /// </summary>
        public TSTipoAmbiente tpAmb;
        /// <summary>
        /// Dates and times are strings, so the serializer writes the text exactly as given, with no
        /// formatting or check.
        /// </summary>
        public string dhEmi;
        public string verAplic;
        public string serie;
        public string nDPS;
        public string dCompet;
        public TSEmitenteDPS tpEmit;
        public string cLocEmi;
        /// <summary>
        /// Reference fields such as subst, interm or IBSCBS are left out of the XML entirely while
        /// they are null.
        /// </summary>
        public TCSubstituicao subst;
        public TCInfoPrestador prest;
        public TCInfoPessoa toma;
        public TCInfoPessoa interm;
        public TCServ serv;
        public TCInfoValores valores;
        public TCRTCInfoIBSCBS IBSCBS;
        /// <summary>
        /// Written as the Id attribute of infDPS, typed as an XML Schema ID.
        /// </summary>
        [XmlAttribute(DataType = "ID")]
        public string Id;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoAmbiente { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    /// <summary>
    /// Only "1" and "3" are members, so reading any other tpEmit text, such as "2", makes
    /// deserialization fail.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSEmitenteDPS { [XmlEnum("1")] Item1, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCSubstituicao
    {
        public string chSubstda;
        public TSCodJustSubst cMotivo;
        public string xMotivo;
    }

    /// <summary>
    /// The only accepted cMotivo text is "99".
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSCodJustSubst { [XmlEnum("99")] Item99 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoPrestador
    {
        /// <summary>
        /// Same CNPJ/CPF choice as in tcIdentificacaoPessoaEmpresaComIM, driven by ItemChoiceType1.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType1 ItemElementName;
        public string CAEPF;
        public string IM;
        public TCRegTrib regTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType1 { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRegTrib
    {
        public TSOpSimpNac opSimpNac;
        public TSRegimeApuracaoSimpNac regApTribSN;
        /// <summary>
        /// The serializer writes regApTribSN only while this flag is true, and sets the flag to
        /// true when it reads the element; assigning regApTribSN alone leaves it out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool regApTribSNSpecified;
        /// <summary>
        /// Has no Specified flag, so regEspTrib is always written; left unset, it goes out as "0".
        /// </summary>
        public TSRegEspTrib regEspTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSOpSimpNac { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRegimeApuracaoSimpNac { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    /// <summary>
    /// "4" and "5" have no member, so they cannot be read or written.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRegEspTrib { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("6")] Item6 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoPessoa
    {
        /// <summary>
        /// Choice driven by ItemChoiceType2; this type serves both toma and interm.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType2 ItemElementName;
        public string IM;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType2 { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCEndereco
    {
        /// <summary>
        /// The element name follows the runtime type of Item: a TCEnderNac is written as endNac and
        /// a TCEnderExt as endExt, and any other type makes serialization throw. The element is
        /// written before xLgr, following field order.
        /// </summary>
        [XmlElement("endExt", typeof(TCEnderExt))]
        [XmlElement("endNac", typeof(TCEnderNac))]
        public object Item;
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCEnderNac
    {
        public string cMun;
        public string CEP;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCEnderExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCServ
    {
        public TCLocPrest locPrest;
        public TCCServ cServ;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCLocPrest
    {
        /// <summary>
        /// Single-option choice: the only ItemChoiceType3 member, cLocPrestacao, is also the
        /// default, so the tag needs no setting.
        /// </summary>
        [XmlElement("cLocPrestacao", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType3 ItemElementName;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType3 { cLocPrestacao }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCCServ
    {
        public string cTribNac;
        public string cTribMun;
        public string xDescServ;
        public string cNBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoValores
    {
        public TCVServPrest vServPrest;
        public TCVDescCondIncond vDescCondIncond;
        public TCInfoTributacao trib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCVServPrest
    {
        /// <summary>
        /// Money values are strings, so the decimal separator and the number of places reach the
        /// XML exactly as the caller formatted them.
        /// </summary>
        public string vReceb;
        public string vServ;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCVDescCondIncond
    {
        public string vDescIncond;
        public string vDescCond;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCInfoTributacao
    {
        public TCTribMunicipal tribMun;
        public TCTribFederal tribFed;
        public TCTribTotal totTrib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribMunicipal
    {
        public TSTribISSQN tribISSQN;
        public TSTipoImunidadeISSQN tpImunidade;
        /// <summary>
        /// Set this to true to write tpImunidade; while it is false the element is omitted, even
        /// though the enum holds Item0.
        /// </summary>
        [XmlIgnore]
        public bool tpImunidadeSpecified;
        public TCExigSuspensa exigSusp;
        /// <summary>
        /// Always written; a new instance sends "1".
        /// </summary>
        public TSTipoRetISSQN tpRetISSQN;
        public string pAliq;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTribISSQN { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoImunidadeISSQN { [XmlEnum("0")] Item0 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoRetISSQN { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCExigSuspensa
    {
        public TSOpExigSuspensa tpSusp;
        public string nProcesso;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSOpExigSuspensa { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribFederal
    {
        public TCTribOutrosPisCofins piscofins;
        public string vRetCP;
        public string vRetIRRF;
        public string vRetCSLL;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribOutrosPisCofins
    {
        /// <summary>
        /// Always written; left unset, it sends "00", since Item00 is the first member.
        /// </summary>
        public TSTipoCST CST;
        public string vBCPisCofins;
        public string pAliqPis;
        public string pAliqCofins;
        public string vPis;
        public string vCofins;
        public TSTipoRetPISCofins tpRetPisCofins;
        /// <summary>
        /// tpRetPisCofins is written only while this flag is true.
        /// </summary>
        [XmlIgnore]
        public bool tpRetPisCofinsSpecified;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoCST
    {
        /// <summary>
        /// Text values are two digits, so reading "0" or "1" instead of "00" or "01" fails.
        /// </summary>
        [XmlEnum("00")] Item00, [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05, [XmlEnum("06")] Item06, [XmlEnum("07")] Item07, [XmlEnum("08")] Item08, [XmlEnum("09")] Item09
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSTipoRetPISCofins
    {
        [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5, [XmlEnum("6")] Item6, [XmlEnum("7")] Item7, [XmlEnum("8")] Item8, [XmlEnum("9")] Item9
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribTotal
    {
        /// <summary>
        /// Only TCTribTotalMonet is allowed in Item, and it is written as vTotTrib; any other
        /// runtime type makes serialization throw.
        /// </summary>
        [XmlElement("vTotTrib", typeof(TCTribTotalMonet))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCTribTotalMonet
    {
        public string vTotTribFed;
        public string vTotTribEst;
        public string vTotTribMun;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoIBSCBS
    {
        /// <summary>
        /// finNFSe has one member and no Specified flag, so every IBSCBS group that is present
        /// sends finNFSe "0".
        /// </summary>
        public TSRTCFinNFSe finNFSe;
        public TSRTCIndFinal indFinal;
        public string cIndOp;
        public TSRTCTpOper tpOper;
        /// <summary>
        /// tpOper goes out only while this flag is true; the same rule holds for
        /// tpEnteGovSpecified.
        /// </summary>
        [XmlIgnore]
        public bool tpOperSpecified;
        /// <summary>
        /// Written as gRefNFSe with one refNFSe child per string; a null array omits the group,
        /// while an empty array writes an empty gRefNFSe.
        /// </summary>
        [XmlArrayItem("refNFSe", IsNullable = false)]
        public string[] gRefNFSe;
        public TSRTCTpEnteGov tpEnteGov;
        [XmlIgnore]
        public bool tpEnteGovSpecified;
        /// <summary>
        /// Always written, defaulting to "0".
        /// </summary>
        public TSRTCIndDest indDest;
        public TCRTCInfoDest dest;
        public TCRTCInfoImovel imovel;
        public TCRTCInfoValoresIBSCBS valores;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCFinNFSe { [XmlEnum("0")] Item0 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCIndFinal { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpOper { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4, [XmlEnum("5")] Item5 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpEnteGov { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("4")] Item4 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCIndDest { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1 }

    /// <summary>
    /// Codes for tipoChaveDFe in TCRTCListaDocDFe; "4" to "8" have no member.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTipoChaveDFe { [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3, [XmlEnum("9")] Item9 }

    /// <summary>
    /// Two-digit codes used by tpReeRepRes; a new TCRTCListaDoc sends "01".
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public enum TSRTCTpReeRepRes { [XmlEnum("01")] Item01, [XmlEnum("02")] Item02, [XmlEnum("03")] Item03, [XmlEnum("04")] Item04, [XmlEnum("99")] Item99 }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoDest
    {
        /// <summary>
        /// Choice driven by ItemChoiceType8, with the same tag rules as the other CNPJ/CPF pairs.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType8 ItemElementName;
        public string xNome;
        public TCEndereco end;
        public string fone;
        public string email;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse", IncludeInSchema = false)]
    public enum ItemChoiceType8 { CNPJ, CPF }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoImovel
    {
        public string inscImobFisc;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoValoresIBSCBS
    {
        /// <summary>
        /// Each array item becomes a documentos element inside a gReeRepRes wrapper.
        /// </summary>
        [XmlArrayItem("documentos", IsNullable = false)]
        public TCRTCListaDoc[] gReeRepRes;
        public TCRTCInfoTributosIBSCBS trib;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCListaDoc
    {
        /// <summary>
        /// As in TCEndereco.Item, the tag is chosen by runtime type: TCRTCListaDocDFe gives
        /// dFeNacional, TCRTCListaDocFiscalOutro gives docFiscalOutro, and TCRTCListaDocOutro gives
        /// docOutro.
        /// </summary>
        [XmlElement("dFeNacional", typeof(TCRTCListaDocDFe))]
        [XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro))]
        [XmlElement("docOutro", typeof(TCRTCListaDocOutro))]
        public object Item;
        public TCRTCListaDocFornec fornec;
        public string dtEmiDoc;
        public string dtCompDoc;
        public TSRTCTpReeRepRes tpReeRepRes;
        public string xTpReeRepRes;
        public string vlrReeRepRes;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCListaDocDFe
    {
        public TSRTCTipoChaveDFe tipoChaveDFe;
        public string xTipoChaveDFe;
        public string chaveDFe;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCListaDocFiscalOutro
    {
        public string cMunDocFiscal;
        public string nDocFiscal;
        public string xDocFiscal;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCListaDocOutro
    {
        public string nDoc;
        public string xDoc;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCListaDocFornec
    {
        /// <summary>
        /// There is no choice identifier here, so the supplier number is always tagged CNPJ.
        /// </summary>
        [XmlElement("CNPJ")]
        public string Item;
        public string xNome;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoTributosIBSCBS
    {
        public TCRTCInfoTributosSitClas gIBSCBS;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoTributosSitClas
    {
        /// <summary>
        /// CST here is free text, unlike the enum-checked CST of TCTribOutrosPisCofins, so any
        /// value passes the serializer.
        /// </summary>
        public string CST;
        public string cClassTrib;
        public string cCredPres;
        public TCRTCInfoTributosTribRegular gTribRegular;
        public TCRTCInfoTributosDif gDif;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoTributosTribRegular
    {
        public string CSTReg;
        public string cClassTribReg;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class TCRTCInfoTributosDif
    {
        /// <summary>
        /// Deferral percentages are strings and are written unchanged.
        /// </summary>
        public string pDifUF;
        public string pDifMun;
        public string pDifCBS;
    }
}

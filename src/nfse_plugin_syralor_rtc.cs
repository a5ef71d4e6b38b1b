// Envios de consulta e cancelamento que o plugin transmite ao web service, no formato do xsd.exe,
// só com os membros que o plugin usa.
using System.Xml.Serialization;

namespace nfse_plugin_syralor_rtc
{
    /// <summary>
    /// Root for a lote query in the sped namespace; Prestador and Protocolo are written as child
    /// elements in field order.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class ConsultarLoteRpsEnvio
    {
        /// <summary>
        /// Prestador uses its own nested type rather than tcIdentificacaoPessoaEmpresaComIM, so the
        /// provider goes out as CpfCnpj plus InscricaoMunicipal.
        /// </summary>
        public ConsultarLoteRpsEnvioPrestador Prestador;
        public string Protocolo;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarLoteRpsEnvioPrestador
    {
        /// <summary>
        /// Cnpj and Cpf are separate elements, not a choice: each one that is non-null is written,
        /// so filling only one yields only that tag.
        /// </summary>
        public ConsultarLoteRpsEnvioPrestadorCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarLoteRpsEnvioPrestadorCpfCnpj
    {
        public string Cnpj;
        public string Cpf;
    }

    /// <summary>
    /// Root for a query of the NFS-e by RPS: Pedido holds the RPS identification followed by the
    /// provider.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class ConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvioPedido Pedido;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseRpsEnvioPedido
    {
        public ConsultarNfseRpsEnvioPedidoIdentificacaoRps IdentificacaoRps;
        public ConsultarNfseRpsEnvioPedidoPrestador Prestador;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseRpsEnvioPedidoIdentificacaoRps
    {
        /// <summary>
        /// Numero, Serie and Tipo are strings and are written as given, with no check against a
        /// list of types.
        /// </summary>
        public string Numero;
        public string Serie;
        public string Tipo;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseRpsEnvioPedidoPrestador
    {
        public ConsultarNfseRpsEnvioPedidoPrestadorCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseRpsEnvioPedidoPrestadorCpfCnpj
    {
        public string Cnpj;
        public string Cpf;
    }

    /// <summary>
    /// Root for a query by number range; the Faixa bounds and Pagina are plain text.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class ConsultarNfseFaixaEnvio
    {
        public ConsultarNfseFaixaEnvioPedido Pedido;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseFaixaEnvioPedido
    {
        public ConsultarNfseFaixaEnvioPedidoPrestador Prestador;
        public ConsultarNfseFaixaEnvioPedidoFaixa Faixa;
        /// <summary>
        /// Pagina is text; while it is null the element is left out.
        /// </summary>
        public string Pagina;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseFaixaEnvioPedidoPrestador
    {
        public ConsultarNfseFaixaEnvioPedidoPrestadorCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseFaixaEnvioPedidoPrestadorCpfCnpj
    {
        public string Cnpj;
        public string Cpf;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class ConsultarNfseFaixaEnvioPedidoFaixa
    {
        /// <summary>
        /// Both bounds are strings, so nothing here checks that NumeroNfseInicial is not above
        /// NumeroNfseFinal.
        /// </summary>
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    /// <summary>
    /// Root for cancellation: Pedido wraps InfPedidoCancelamento, which holds the NFS-e
    /// identification, the CodigoCancelamento and an Id attribute.
    /// </summary>
    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    [XmlRoot(Namespace = "http://www.sped.fazenda.gov.br/nfse", IsNullable = false)]
    public class CancelarNfseEnvio
    {
        public CancelarNfseEnvioPedido Pedido;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class CancelarNfseEnvioPedido
    {
        public CancelarNfseEnvioPedidoInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class CancelarNfseEnvioPedidoInfPedidoCancelamento
    {
        public CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfse IdentificacaoNfse;
        public string CodigoCancelamento;
        /// <summary>
        /// Written as an attribute of InfPedidoCancelamento, and omitted while null.
        /// </summary>
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfse
    {
        public string Numero;
        /// <summary>
        /// Same Cnpj/Cpf pair as in the query types; each non-null one is written.
        /// </summary>
        public CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfseCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// CodigoMunicipio is written after InscricaoMunicipal, following field order.
        /// </summary>
        public string CodigoMunicipio;
    }

    [XmlType(Namespace = "http://www.sped.fazenda.gov.br/nfse")]
    public class CancelarNfseEnvioPedidoInfPedidoCancelamentoIdentificacaoNfseCpfCnpj
    {
        public string Cnpj;
        public string Cpf;
    }
}

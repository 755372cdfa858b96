/*
 * Describes, as XmlSerializer classes, the messages of one NFS-e web service. These are the
 * synchronous RPS lot request with its nested declaration, provider, taker and values; the
 * response, which carries either issued notes or error lists; and the cancellation request and
 * response. Every type is bound to the single namespace held in Layout.Ns. Optional numeric
 * elements use the XxxSpecified pattern. The CNPJ/CPF choice and the response bodies rely on
 * choice identifiers or element-to-type mappings, so writing and reading depend on those extra
 * members being set or checked.
 */
using System;
using System.Xml.Serialization;

namespace CalveRen.BethaSistemas.nfse
{
    /// <summary>
    /// Holds the one namespace that every type in this file is bound to. Changing it changes the
    /// namespace every element is written in and expected in when read.
    /// </summary>
    internal static class Layout
    {
        public const string Ns = "http://www.betha.com.br/e-nota-contribuinte-ws";
    }

    /// <summary>
    /// Standalone root with a versaoDados element and a versao attribute. No other type here
    /// references it.
    /// </summary>
    [XmlType(Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class cabecalho
    {
        public string versaoDados { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class EnviarLoteRpsSincronoEnvio
    {
        /// <summary>
        /// A null LoteRps is left out when writing, which produces an empty request element.
        /// </summary>
        public tcLoteRps LoteRps { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcLoteRps
    {
        public string NumeroLote { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        /// <summary>
        /// Always written, as 0 when unset. Nothing here ties it to the length of ListaRps, so the
        /// two must be set together.
        /// </summary>
        public int QuantidadeRps { get; set; }
        /// <summary>
        /// Written as a ListaRps wrapper element with one Rps child per array entry.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps { get; set; }
        [XmlAttribute]
        public string Id { get; set; }
        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcCpfCnpj
    {
        /// <summary>
        /// Item is written as a Cnpj or a Cpf element according to ItemElementName. If
        /// ItemElementName is never set, it keeps its enum default, Cnpj. On read, the element name
        /// found sets ItemElementName.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    /// <summary>
    /// Member names must equal the element names listed on Item, because the serializer maps
    /// between them by name.
    /// </summary>
    [XmlType(Namespace = Layout.Ns, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps { get; set; }
        /// <summary>
        /// DataType date writes only the date part, as yyyy-MM-dd, so any time of day on the
        /// DateTime is dropped.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia { get; set; }
        public tcDadosServico Servico { get; set; }
        public tcIdentificacaoPrestador Prestador { get; set; }
        public tcDadosTomador Tomador { get; set; }
        /// <summary>
        /// These three sbyte codes have no Specified flag, so each is always written, as 0 when
        /// unset.
        /// </summary>
        public sbyte RegimeEspecialTributacao { get; set; }
        public sbyte OptanteSimplesNacional { get; set; }
        public sbyte IncentivoFiscal { get; set; }
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao { get; set; }
        public sbyte Status { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcIdentificacaoRps
    {
        public string Numero { get; set; }
        public string Serie { get; set; }
        public sbyte Tipo { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores { get; set; }
        public sbyte IssRetido { get; set; }
        /// <summary>
        /// ResponsavelRetencao, CodigoCnae and MunicipioIncidencia are written only when their
        /// XxxSpecified flag is true, and reading sets the flag when the element is present.
        /// IssRetido, ItemListaServico, Discriminacao and CodigoMunicipio have no flag and are
        /// always written.
        /// </summary>
        public sbyte ResponsavelRetencao { get; set; }
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified { get; set; }
        public string ItemListaServico { get; set; }
        public int CodigoCnae { get; set; }
        [XmlIgnore]
        public bool CodigoCnaeSpecified { get; set; }
        public string Discriminacao { get; set; }
        public int CodigoMunicipio { get; set; }
        public sbyte ExigibilidadeISS { get; set; }
        public int MunicipioIncidencia { get; set; }
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos and OutrasRetencoes have no Specified flag and always appear, as 0 when
        /// unset. Every other amount here appears only when its flag is true. For example, setting
        /// ValorIss = 30 without ValorIssSpecified = true leaves ValorIss out of the XML.
        /// </summary>
        public decimal ValorServicos { get; set; }
        public decimal ValorDeducoes { get; set; }
        [XmlIgnore]
        public bool ValorDeducoesSpecified { get; set; }
        public decimal ValorPis { get; set; }
        [XmlIgnore]
        public bool ValorPisSpecified { get; set; }
        public decimal ValorCofins { get; set; }
        [XmlIgnore]
        public bool ValorCofinsSpecified { get; set; }
        public decimal ValorInss { get; set; }
        [XmlIgnore]
        public bool ValorInssSpecified { get; set; }
        public decimal ValorIr { get; set; }
        [XmlIgnore]
        public bool ValorIrSpecified { get; set; }
        public decimal ValorCsll { get; set; }
        [XmlIgnore]
        public bool ValorCsllSpecified { get; set; }
        public decimal OutrasRetencoes { get; set; }
        public decimal ValorIss { get; set; }
        [XmlIgnore]
        public bool ValorIssSpecified { get; set; }
        public decimal Aliquota { get; set; }
        [XmlIgnore]
        public bool AliquotaSpecified { get; set; }
        public decimal DescontoIncondicionado { get; set; }
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified { get; set; }
        public decimal DescontoCondicionado { get; set; }
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador { get; set; }
        public string RazaoSocial { get; set; }
        public tcEndereco Endereco { get; set; }
        public tcContato Contato { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcEndereco
    {
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        /// <summary>
        /// The address municipality is optional through CodigoMunicipioSpecified. The service's
        /// CodigoMunicipio, by contrast, is always written.
        /// </summary>
        public int CodigoMunicipio { get; set; }
        [XmlIgnore]
        public bool CodigoMunicipioSpecified { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcContato
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// Response to the synchronous send. Besides lot number, receipt date and protocol, Item holds
    /// one of three body types, so code reading it must test its runtime type.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class EnviarLoteRpsSincronoResposta
    {
        public string NumeroLote { get; set; }
        /// <summary>
        /// Has no DataType, so it is read as a full date-time value.
        /// </summary>
        public DateTime DataRecebimento { get; set; }
        public string Protocolo { get; set; }
        /// <summary>
        /// On read, the element name picks the type: ListaNfse becomes
        /// EnviarLoteRpsSincronoRespostaListaNfse. On write, the runtime type picks the element
        /// name.
        /// </summary>
        [XmlElement("ListaNfse", typeof(EnviarLoteRpsSincronoRespostaListaNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    public class EnviarLoteRpsSincronoRespostaListaNfse
    {
        /// <summary>
        /// Unwrapped array, so each CompNfse element sits directly under ListaNfse.
        /// </summary>
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcCompNfse
    {
        public tcNfse Nfse { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcNfse
    {
        public tcInfNfse InfNfse { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcInfNfse
    {
        public string Numero { get; set; }
        public string CodigoVerificacao { get; set; }
        public DateTime DataEmissao { get; set; }
        public string OutrasInformacoes { get; set; }
        /// <summary>
        /// Echoes the same declaration type that the request sends.
        /// </summary>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico { get; set; }
    }

    /// <summary>
    /// Also a root type, and reused as the body of both the send response and the cancellation
    /// response.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class ListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcMensagemRetorno
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public string Correcao { get; set; }
    }

    /// <summary>
    /// Lot-level messages carry IdentificacaoRps, which ties each message to one RPS.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class ListaMensagemRetornoLote
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse { get; set; }
        /// <summary>
        /// Id is an attribute of InfPedidoCancelamento, not a child element.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = Layout.Ns)]
    public class tcIdentificacaoNfse
    {
        public string Numero { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        /// <summary>
        /// Always written, as 0 when unset.
        /// </summary>
        public int CodigoMunicipio { get; set; }
    }

    /// <summary>
    /// Only ListaMensagemRetorno is mapped. Any other child is skipped on read, which leaves Item
    /// null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Layout.Ns)]
    [XmlRoot(Namespace = Layout.Ns, IsNullable = false)]
    public class CancelarNfseResposta
    {
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item { get; set; }
    }
}

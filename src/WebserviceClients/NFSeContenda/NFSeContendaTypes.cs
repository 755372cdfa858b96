/*
 * Data classes that XmlSerializer maps to and from the request and response bodies of the
 * NFSeContenda contract; each property becomes a child element of the same name unless an
 * attribute says otherwise. Every request pairs a tcIdentificacaoRequerente with its payload.
 * Replies that may hold one of several element kinds use object-typed members, so readers must
 * test the runtime type or the parallel choice array. Bool members ending in Specified are marked
 * XmlIgnore and decide whether the matching optional decimal is written at all.
 */
using System;
using System.Xml.Serialization;

namespace WebserviceClients.NFSeContenda
{
    /// <summary>
    /// Carried by EnviarLoteRpsEnvio, ConsultarLoteRpsEnvio and CancelarNfseEnvio alike. Homologa
    /// is written as the text true or false.
    /// </summary>
    public class tcIdentificacaoRequerente
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        public string Senha { get; set; }
        public bool Homologa { get; set; }
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// One element is written, named Cnpj or Cpf according to ItemElementName; on reading, the
        /// element found sets ItemElementName. Leaving ItemElementName at its default, Cnpj, writes
        /// a CPF number under a Cnpj tag.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    /// <summary>
    /// Left out of any generated schema and used only as the choice identifier for tcCpfCnpj.Item.
    /// Its member names must match the XmlElement names exactly.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf
    }

    public class EnviarLoteRpsEnvio
    {
        public tcIdentificacaoRequerente IdentificacaoRequerente { get; set; }
        public tcLoteRps LoteRps { get; set; }
    }

    public class tcLoteRps
    {
        public string NumeroLote { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        /// <summary>
        /// Set independently of ListaRps; nothing in this class keeps the count equal to the number
        /// of Rps entries.
        /// </summary>
        public int QuantidadeRps { get; set; }
        /// <summary>
        /// Written as a ListaRps wrapper with one Rps child per entry. A null entry is skipped
        /// rather than sent as nil, and a null array omits the wrapper.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps { get; set; }
        /// <summary>
        /// Serialized as an attribute on the LoteRps element, not as a child element.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico { get; set; }
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps { get; set; }
        /// <summary>
        /// DataType date writes only the yyyy-MM-dd part, so the time of day is dropped, and
        /// reading yields midnight.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia { get; set; }
        public tcDadosServico Servico { get; set; }
        public tcIdentificacaoPrestador Prestador { get; set; }
        public tcDadosTomador Tomador { get; set; }
        /// <summary>
        /// The sbyte codes here and elsewhere are written as plain numbers and can only hold −128
        /// to 127.
        /// </summary>
        public sbyte RegimeEspecialTributacao { get; set; }
        public sbyte IncentivoFiscal { get; set; }
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao { get; set; }
        public sbyte Status { get; set; }
    }

    public class tcIdentificacaoRps
    {
        public string Numero { get; set; }
        public string Serie { get; set; }
        public sbyte Tipo { get; set; }
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores { get; set; }
        public sbyte IssRetido { get; set; }
        public sbyte ResponsavelRetencao { get; set; }
        public string Discriminacao { get; set; }
        public int CodigoMunicipio { get; set; }
        public sbyte ExigibilidadeISS { get; set; }
        public int MunicipioIncidencia { get; set; }
        /// <summary>
        /// Written as a ListaItensServico wrapper holding one ItemServico per entry.
        /// </summary>
        [XmlArrayItem("ItemServico", IsNullable = false)]
        public tcItemServico[] ListaItensServico { get; set; }
    }

    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos, OutrasRetencoes, ValTotTributos and ValorIss have no Specified flag, so
        /// they are always written, as 0 when never set.
        /// </summary>
        public decimal ValorServicos { get; set; }
        public decimal ValorDeducoes { get; set; }
        /// <summary>
        /// Example: ValorDeducoes = 10.50 with ValorDeducoesSpecified left false sends no
        /// ValorDeducoes element at all. On reading, the flag turns true only when the element is
        /// present.
        /// </summary>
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
        public decimal ValTotTributos { get; set; }
        public decimal ValorIss { get; set; }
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

    public class tcItemServico
    {
        public string ItemListaServico { get; set; }
        public int CodigoCnae { get; set; }
        public string Descricao { get; set; }
        public sbyte Tributavel { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ValorDesconto { get; set; }
        /// <summary>
        /// ValorDesconto follows the same rule: it is written only when this flag is true.
        /// </summary>
        [XmlIgnore]
        public bool ValorDescontoSpecified { get; set; }
        public decimal ValorLiquido { get; set; }
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador { get; set; }
        public string RazaoSocial { get; set; }
        public tcEndereco Endereco { get; set; }
        public tcContato Contato { get; set; }
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
    }

    public class tcEndereco
    {
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        /// <summary>
        /// Cep is a string here, so leading zeros survive as typed.
        /// </summary>
        public int CodigoMunicipio { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
    }

    public class tcContato
    {
        public string Email { get; set; }
    }

    public class EnviarLoteRpsResposta
    {
        /// <summary>
        /// The reply's children are read in document order into Items, with the matching
        /// ItemsChoiceType at the same index in ItemsElementName. NumeroLote and Protocolo arrive
        /// as string, DataRecebimento as DateTime and ListaMensagemRetorno as that class. Example:
        /// a reply with NumeroLote, DataRecebimento and Protocolo yields three entries in each
        /// array.
        /// </summary>
        [XmlElement("NumeroLote", typeof(string))]
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("Protocolo", typeof(string))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName { get; set; }
    }

    /// <summary>
    /// Names must match the element names listed on EnviarLoteRpsResposta.Items for the choice
    /// identifier to resolve.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        NumeroLote,
        DataRecebimento,
        Protocolo,
        ListaMensagemRetorno
    }

    public class ListaMensagemRetorno
    {
        /// <summary>
        /// A plain XmlElement on an array gives repeated MensagemRetorno children directly under
        /// ListaMensagemRetorno, with no extra wrapper.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno { get; set; }
    }

    public class tcMensagemRetorno
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public string Correcao { get; set; }
    }

    /// <summary>
    /// Same shape as ListaMensagemRetorno, but each message names the RPS it concerns through
    /// IdentificacaoRps and carries no Correcao.
    /// </summary>
    public class ListaMensagemRetornoLote
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno { get; set; }
    }

    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoRequerente IdentificacaoRequerente { get; set; }
        public string NumeroLote { get; set; }
    }

    public class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// Stays 0 when the reply has no Situacao element.
        /// </summary>
        public int Situacao { get; set; }
        /// <summary>
        /// Holds whichever one of ListaNfse, ListaMensagemRetorno or ListaMensagemRetornoLote was
        /// read, typed by element name. Callers pick the case with a type test, and null means none
        /// of the three was present.
        /// </summary>
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        public object Item { get; set; }
    }

    public class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse { get; set; }
    }

    public class tcCompNfse
    {
        public tcNfse Nfse { get; set; }
    }

    public class tcNfse
    {
        public tcInfNfse InfNfse { get; set; }
    }

    public class tcInfNfse
    {
        public string Numero { get; set; }
        public string ChaveAcesso { get; set; }
        public string CodigoVerificacao { get; set; }
        /// <summary>
        /// Without a DataType this is a full dateTime, unlike the date-only fields of the
        /// declaration.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        /// <summary>
        /// Reuses the request-side declaration type, so a queried NFS-e carries back the same
        /// structure that was sent.
        /// </summary>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico { get; set; }
    }

    public class CancelarNfseEnvio
    {
        public tcIdentificacaoRequerente IdentificacaoRequerente { get; set; }
        public tcPedidoCancelamento Pedido { get; set; }
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento { get; set; }
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse { get; set; }
        public string ChaveAcesso { get; set; }
        public sbyte CodigoCancelamento { get; set; }
    }

    public class tcIdentificacaoNfse
    {
        public string Numero { get; set; }
        public tcCpfCnpj CpfCnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        public int CodigoMunicipio { get; set; }
    }

    public class CancelarNfseResposta
    {
        /// <summary>
        /// The only mapped type is ListaMensagemRetorno, so Item is either that or null.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item { get; set; }
    }
}

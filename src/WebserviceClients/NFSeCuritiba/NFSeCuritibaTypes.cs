/*
 * XmlSerializer data classes for the NFSeCuritiba contract. They reuse the type names of the
 * NFSeContenda classes but differ in shape: there is no requester block, tcCpfCnpj has separate
 * Cpf and Cnpj properties instead of a choice, and lot and RPS numbers are ulong. Response lists
 * sit under XmlArrayItem wrappers. Reply classes use typed properties, so an element missing from
 * a reply leaves its default (null, 0 or DateTime.MinValue).
 */
using System;
using System.Xml.Serialization;

namespace WebserviceClients.NFSeCuritiba
{
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps { get; set; }
    }

    public class tcLoteRps
    {
        /// <summary>
        /// As a ulong the lot number is written as bare digits, so any leading zeros are lost.
        /// </summary>
        public ulong NumeroLote { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        public int QuantidadeRps { get; set; }
        /// <summary>
        /// Written as a ListaRps wrapper with one Rps child per entry. Null entries are skipped.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public Rps[] ListaRps { get; set; }
    }

    public class Rps
    {
        public tcInfRps InfRps { get; set; }
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
        /// <summary>
        /// Written as a full dateTime whose offset depends on DateTimeKind: Utc adds Z, Local adds
        /// the local offset, and Unspecified adds none.
        /// </summary>
        public DateTime DataEmissao { get; set; }
        public byte NaturezaOperacao { get; set; }
        /// <summary>
        /// Nullable, so when null it is still written, as an empty element marked xsi:nil, rather
        /// than left out.
        /// </summary>
        public byte? RegimeEspecialTributacao { get; set; }
        public byte OptanteSimplesNacional { get; set; }
        public byte IncentivadorCultural { get; set; }
        public byte Status { get; set; }
        public tcDadosServico Servico { get; set; }
        public tcIdentificacaoPrestador Prestador { get; set; }
        public tcDadosTomador Tomador { get; set; }
    }

    public class tcIdentificacaoRps
    {
        public ulong Numero { get; set; }
        public byte Tipo { get; set; }
    }

    public class tcDadosServico
    {
        public tcValores Valores { get; set; }
        public string ItemListaServico { get; set; }
        public string Discriminacao { get; set; }
        public int CodigoMunicipio { get; set; }
    }

    /// <summary>
    /// There are no Specified flags here, so every value is written, including 0 for any left
    /// unset.
    /// </summary>
    public class tcValores
    {
        public decimal ValorServicos { get; set; }
        public decimal ValorDeducoes { get; set; }
        public decimal ValorPis { get; set; }
        public decimal ValorCofins { get; set; }
        public decimal ValorInss { get; set; }
        public decimal ValorIr { get; set; }
        public decimal ValorCsll { get; set; }
        public byte IssRetido { get; set; }
        public decimal ValorIss { get; set; }
        public decimal ValorIssRetido { get; set; }
        public decimal OutrasRetencoes { get; set; }
        public decimal BaseCalculo { get; set; }
        public decimal Aliquota { get; set; }
        public decimal ValorLiquidoNfse { get; set; }
        public decimal DescontoIncondicionado { get; set; }
        public decimal DescontoCondicionado { get; set; }
    }

    public class tcIdentificacaoPrestador
    {
        public string Cnpj { get; set; }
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

    /// <summary>
    /// These are two plain properties rather than a choice: each non-null one is written and a null
    /// one is omitted. Setting both sends both elements.
    /// </summary>
    public class tcCpfCnpj
    {
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
    }

    public class tcEndereco
    {
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public int CodigoMunicipio { get; set; }
        public string Uf { get; set; }
        /// <summary>
        /// Cep is an int, so a code typed as 01234567 is sent as 1234567.
        /// </summary>
        public int Cep { get; set; }
    }

    public class tcContato
    {
        public string Email { get; set; }
    }

    public class MensagemRetorno
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public string Correcao { get; set; }
    }

    public class EnviarLoteRpsResposta
    {
        public DateTime DataRecebimento { get; set; }
        public string Protocolo { get; set; }
        /// <summary>
        /// Read from a ListaMensagemRetorno wrapper of MensagemRetorno children; it stays null when
        /// the reply has no such wrapper.
        /// </summary>
        [XmlArrayItem("MensagemRetorno", IsNullable = false)]
        public MensagemRetorno[] ListaMensagemRetorno { get; set; }
    }

    public class ConsultarSituacaoLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador { get; set; }
        public string Protocolo { get; set; }
    }

    public class ConsultarSituacaoLoteRpsResposta
    {
        /// <summary>
        /// It stays null when the reply has no Situacao element, which keeps that case apart from a
        /// real value.
        /// </summary>
        public int? Situacao { get; set; }
        [XmlArrayItem("MensagemRetorno", IsNullable = false)]
        public MensagemRetorno[] ListaMensagemRetorno { get; set; }
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador { get; set; }
        public string Protocolo { get; set; }
    }

    public class ConsultarLoteRpsResposta
    {
        public ConsultarLoteRpsRespostaListaNfse ListaNfse { get; set; }
        [XmlArrayItem("MensagemRetorno", IsNullable = false)]
        public MensagemRetorno[] ListaMensagemRetorno { get; set; }
    }

    public class ConsultarLoteRpsRespostaListaNfse
    {
        /// <summary>
        /// A plain XmlElement on an array reads repeated CompNfse children directly under
        /// ListaNfse.
        /// </summary>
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
        public ulong Numero { get; set; }
        public string CodigoVerificacao { get; set; }
        public DateTime DataEmissao { get; set; }
        /// <summary>
        /// This is the same type as tcInfRps.IdentificacaoRps, so Numero and Tipo can be compared
        /// with the values that were sent.
        /// </summary>
        public tcIdentificacaoRps IdentificacaoRps { get; set; }
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido { get; set; }
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento { get; set; }
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse { get; set; }
    }

    public class tcIdentificacaoNfse
    {
        /// <summary>
        /// Numero is a ulong here, where the NFSeContenda counterpart uses a string.
        /// </summary>
        public ulong Numero { get; set; }
        public string Cnpj { get; set; }
        public string InscricaoMunicipal { get; set; }
        public int CodigoMunicipio { get; set; }
    }

    public class CancelarNfseResposta
    {
        /// <summary>
        /// Cancellation replies carry only messages; a null list means no ListaMensagemRetorno
        /// element was read.
        /// </summary>
        [XmlArrayItem("MensagemRetorno", IsNullable = false)]
        public MensagemRetorno[] ListaMensagemRetorno { get; set; }
    }
}

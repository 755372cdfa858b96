/*
 * Flat data object for one service note: its numbers and dates, the issuing company, the client
 * and its address, service codes and texts, monetary totals, a list of tax lines, a list of
 * reimbursements and the optional IBS/CBS block. The ...ApenasNumeros members are read-only views
 * that strip formatting from the matching field on every read. Nested classes describe a
 * reimbursement, its supplier and the document it refers to.
 */
using System;
using System.Collections.Generic;
using Infra.TypeExtension;

namespace DataTransfer.DTO
{
    public class NotaFiscalDeServicosDTO
    {
        public int? NumeroDaNota { get; set; }
        public int? NumeroDoRPS { get; set; }
        public string Serie { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string CodigoDeVerificacao { get; set; }
        public string LinkNFSe { get; set; }
        /// <summary>
        /// The only non-nullable date, so an unset value is DateTime.MinValue, not null.
        /// </summary>
        public DateTime DataDeEmissao { get; set; }
        public DateTime? DataDeReferencia { get; set; }
        public DateTime? DataDeVencimento { get; set; }
        public DateTime? DataDoCancelamento { get; set; }

        public string CnpjDaEmpresa { get; set; }
        /// <summary>
        /// Computed on each read and never stored: "12.345.678/0001-90" gives "12345678000190", and
        /// a null CnpjDaEmpresa gives null rather than throwing.
        /// </summary>
        public string CnpjDaEmpresaApenasNumeros => CnpjDaEmpresa.RemoveNonNumericChars();
        public string InscricaoMunicipalDaEmpresa { get; set; }
        public string InscricaoMunicipalDaEmpresaApenasNumeros => InscricaoMunicipalDaEmpresa.RemoveNonNumericChars();
        public string OptanteSimplesNacional { get; set; }
        public string IncentivadorCultural { get; set; }
        public int? IdRegimeTributacaoMunicipal { get; set; }
        public int? NaturezaTributacaoMunicipal { get; set; }

        /// <summary>
        /// Kept alongside the separate CNPJ and CPF fields and the combined CnpjCpfDoCliente;
        /// nothing in this class keeps them consistent.
        /// </summary>
        public bool ClientePessoaJuridica { get; set; }
        public string NomeDoCliente { get; set; }
        /// <summary>
        /// Unlike CnpjDoCliente and CpfDoCliente, this combined field has no digits-only view.
        /// </summary>
        public string CnpjCpfDoCliente { get; set; }
        public string CnpjDoCliente { get; set; }
        public string CnpjDoClienteApenasNumeros => CnpjDoCliente.RemoveNonNumericChars();
        public string CpfDoCliente { get; set; }
        public string CpfDoClienteApenasNumeros => CpfDoCliente.RemoveNonNumericChars();
        public string InscricaoEstadualDoCliente { get; set; }
        public string InscricaoMunicipalDoCliente { get; set; }
        public string InscricaoMunicipalDoClienteApenasNumeros => InscricaoMunicipalDoCliente.RemoveNonNumericChars();
        public string EmailDoCliente { get; set; }
        public string EnderecoDoCliente { get; set; }
        public string NumeroDoEnderecoDoCliente { get; set; }
        public string ComplementoDoEnderecoDoCliente { get; set; }
        public string BairroDoCliente { get; set; }
        public string CepDoCliente { get; set; }
        public string MunicipioDoCliente { get; set; }
        public string EstadoDoCliente { get; set; }
        public string CodigoDoIbgeDoMunicipioDoCliente { get; set; }
        public string CodigoTomDoMunicipioDoCliente { get; set; }
        public int? TpEnteGov { get; set; }

        public string CodigoDoIbgeDoMunicipioDePrestacao { get; set; }
        public string CodigoTomDoMunicipioDePrestacao { get; set; }
        public string CodigoDoServicoISS { get; set; }
        public string DescricaoDoServicoISS { get; set; }
        public string CodigoMunicipalDoServico { get; set; }
        public string CodigoNacionalDoServico { get; set; }
        public string CodigoServicoNbs { get; set; }
        /// <summary>
        /// The code string and the nested ServicoNbsDTO are stored independently; ServicoNbs stays
        /// null unless it is set.
        /// </summary>
        public ServicoNbsDTO ServicoNbs { get; set; }
        public string CodigoCnae { get; set; }
        public string DescricaoResumida { get; set; }
        public string DiscriminacaoDosServicos { get; set; }
        public string TextoCargaTributaria { get; set; }

        /// <summary>
        /// Plain decimals that default to 0 with no derived relation here; for example,
        /// ValorTotalLiquido is not computed from the other amounts.
        /// </summary>
        public decimal ValorTotalDosServicos { get; set; }
        public decimal ValorDeducoes { get; set; }
        public decimal ValorDescontoCondicionado { get; set; }
        public decimal ValorDescontoIncondicionado { get; set; }
        public decimal ValorImpostosRetidos { get; set; }
        public decimal ValorTotalLiquido { get; set; }
        public decimal ValorFormacaoDePreco { get; set; }
        public decimal ValorDoReembolso { get; set; }

        /// <summary>
        /// Lists start empty, so callers can add items without a null check; IbsCbsIs, by contrast,
        /// starts null.
        /// </summary>
        public List<ImpostoDaNotaDTO> Impostos { get; set; } = new List<ImpostoDaNotaDTO>();
        public List<Reembolso> Reembolsos { get; set; } = new List<Reembolso>();
        public IbsCbsIsDTO IbsCbsIs { get; set; }

        public class ServicoNbsDTO
        {
            public string IndOp { get; set; }
        }

        /// <summary>
        /// One reimbursement line. DFeNacional, OutroDocFiscal and OutroDocNaoFiscal are separate
        /// properties, and this class does not limit how many of them are set.
        /// </summary>
        public class Reembolso
        {
            public int TipoDeReembolso { get; set; }
            public string Descricao { get; set; }
            public decimal ValorDoReembolso { get; set; }
            public decimal ValorDoDesconto { get; set; }
            public decimal ValorLiquido { get; set; }
            /// <summary>
            /// Both document dates are optional and stay null when unknown.
            /// </summary>
            public DateTime? DataDeEmissaoDoDocumento { get; set; }
            public DateTime? DataDeCompetenciaDoDocumento { get; set; }
            public FornecedorDoReembolso Fornecedor { get; set; }
            public DFeNacionalDoReembolso DFeNacional { get; set; }
            public DocFiscalDoReembolso OutroDocFiscal { get; set; }
            public DocNaoFiscalDoReembolso OutroDocNaoFiscal { get; set; }
        }

        public class FornecedorDoReembolso
        {
            public string Cnpj { get; set; }
            public string Cpf { get; set; }
            public string Nome { get; set; }
        }

        public class DFeNacionalDoReembolso
        {
            /// <summary>
            /// A plain int code with no range check here.
            /// </summary>
            public int TipoChaveDFe { get; set; }
            public string ChaveDFe { get; set; }
        }

        public class DocFiscalDoReembolso
        {
            public string CMunDocFiscal { get; set; }
            public string NDocFiscal { get; set; }
            public string XDocFiscal { get; set; }
        }

        public class DocNaoFiscalDoReembolso
        {
            public string NDoc { get; set; }
            public string XDoc { get; set; }
        }
    }
}

/*
 * Holds a note's IBS/CBS data as a tree of plain property holders. IbsCbsIsDTO wraps IbsCbsDTO,
 * which holds the situation and class records, a presumed-credit code and the general-regime
 * block. That block has one TributoIbsCbsDTO each for Cbs, IbsDaUF and IbsDoMunicipio. No values
 * are checked or computed here.
 */
namespace DataTransfer.DTO
{
    public class IbsCbsIsDTO
    {
        public IbsCbsDTO IbsCbs { get; set; }
    }

    public class IbsCbsDTO
    {
        public SituacaoTributariaIbsCbsDTO SituacaoTributaria { get; set; }
        public ClasseTributariaIbsCbsDTO ClasseTributaria { get; set; }
        public CreditoPresumidoIbsCbsDTO CreditoPresumidoOperacao { get; set; }
        public IbsCbsRegimeGeralDTO IbsCbsRegimeGeral { get; set; }
    }

    public class SituacaoTributariaIbsCbsDTO
    {
        public int Id { get; set; }
        public string Cst { get; set; }
    }

    public class ClasseTributariaIbsCbsDTO
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
    }

    public class CreditoPresumidoIbsCbsDTO
    {
        public string Codigo { get; set; }
    }

    public class IbsCbsRegimeGeralDTO
    {
        public TributacaoRegularIbsCbsDTO TributacaoRegular { get; set; }
        public TributoIbsCbsDTO Cbs { get; set; }
        public TributoIbsCbsDTO IbsDaUF { get; set; }
        public TributoIbsCbsDTO IbsDoMunicipio { get; set; }
    }

    public class TributacaoRegularIbsCbsDTO
    {
        /// <summary>
        /// Nullable, unlike the Id of the records above, so a missing regular-taxation reference
        /// stays null instead of reading as 0.
        /// </summary>
        public int? IdSituacaoTributaria { get; set; }
        public int? IdClasseTributaria { get; set; }
    }

    public class TributoIbsCbsDTO
    {
        public DiferimentoIbsCbsDTO Diferido { get; set; }
    }

    public class DiferimentoIbsCbsDTO
    {
        /// <summary>
        /// A plain decimal with no scale or range check, so 0 looks the same as an unset value.
        /// </summary>
        public decimal PercDiferimento { get; set; }
    }
}

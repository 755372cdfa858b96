/*
 * One tax line of a note, with the due part (rate, base, amount) kept apart from the withheld part
 * (base, percentage, amount); nothing is computed here.
 */
namespace DataTransfer.DTO
{
    public class ImpostoDaNotaDTO
    {
        public string NomeDoImposto { get; set; }
        public decimal Aliquota { get; set; }
        public decimal BaseDeCalculoDoImposto { get; set; }
        public decimal ValorDevido { get; set; }
        public decimal BaseDeCalculoDaRetencao { get; set; }
        public decimal PercentagemRetencao { get; set; }
        public decimal ValorRetido { get; set; }
    }
}

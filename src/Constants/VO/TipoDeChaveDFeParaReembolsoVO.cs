/*
 * Closed set of document-key types for reimbursement, numbered 1 to 3. The private constructor
 * keeps these three as the only instances, each exposing its number in Codigo.
 */
namespace Constants.VO
{
    public class TipoDeChaveDFeParaReembolsoVO
    {
        public static readonly TipoDeChaveDFeParaReembolsoVO NFSe = new TipoDeChaveDFeParaReembolsoVO(1);
        public static readonly TipoDeChaveDFeParaReembolsoVO NFe = new TipoDeChaveDFeParaReembolsoVO(2);
        public static readonly TipoDeChaveDFeParaReembolsoVO CTe = new TipoDeChaveDFeParaReembolsoVO(3);

        private TipoDeChaveDFeParaReembolsoVO(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; }
    }
}

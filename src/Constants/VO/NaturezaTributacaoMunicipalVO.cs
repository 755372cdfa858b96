/*
 * Closed set of municipal taxation nature codes. The private constructor means only the three
 * static instances exist.
 */
namespace Constants.VO
{
    public class NaturezaTributacaoMunicipalVO
    {
        /// <summary>
        /// Codes 1, 6 and 7, each reached through its static instance's Codigo.
        /// </summary>
        public static readonly NaturezaTributacaoMunicipalVO ElotechExigivel = new NaturezaTributacaoMunicipalVO(1);
        public static readonly NaturezaTributacaoMunicipalVO ElotechSuspensaDecisaoJudicial = new NaturezaTributacaoMunicipalVO(6);
        public static readonly NaturezaTributacaoMunicipalVO ElotechSuspensaProcessoAdm = new NaturezaTributacaoMunicipalVO(7);

        private NaturezaTributacaoMunicipalVO(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; }
    }
}

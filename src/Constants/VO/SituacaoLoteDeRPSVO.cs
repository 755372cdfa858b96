/*
 * Lot status codes held as plain int constants: 2 and 3.
 */
namespace Constants.VO
{
    public static class SituacaoLoteDeRPSVO
    {
        public const int Armazenado = 2;
        public const int Erro = 3;
    }
}

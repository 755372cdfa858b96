/*
 * Shared tax names and small code enums. The list names six taxes, and the enum members carry
 * explicit numbers, such as Sim 1 and Nao 2.
 */
namespace Constants
{
    public class Constants
    {
        public static class NomeDeImposto
        {
            public static readonly string[] Nomes = { "ISS", "PIS", "COFINS", "IRPJ", "CSLL", "INSS" };
        }
    }

    public enum TipoRps
    {
        RPS = 1
    }

    public enum SimNao
    {
        Sim = 1,
        Nao = 2
    }

    public enum StatusRps
    {
        Normal = 1
    }
}

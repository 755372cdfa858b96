/*
 * Single country instance, Brasil, which pairs code "1058" with its name. The private constructor
 * allows no others.
 */
namespace Constants.VO
{
    public class PaisVO
    {
        public static readonly PaisVO Brasil = new PaisVO("1058", "Brasil");

        private PaisVO(string codigoRfb, string nome)
        {
            CodigoRfb = codigoRfb;
            Nome = nome;
        }

        public string CodigoRfb { get; }
        public string Nome { get; }
    }
}

/*
 * Closed set of MIME types. The private constructor leaves json and pdf as the only instances,
 * each exposing its string in Tipo.
 */
namespace Constants.VO
{
    public class MimeTypeVO
    {
        public static readonly MimeTypeVO json = new MimeTypeVO("application/json");
        public static readonly MimeTypeVO pdf = new MimeTypeVO("application/pdf");

        private MimeTypeVO(string tipo)
        {
            Tipo = tipo;
        }

        public string Tipo { get; }
    }
}

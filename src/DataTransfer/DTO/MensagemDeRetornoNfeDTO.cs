/*
 * A return message held as three strings: code, message text and correction.
 */
namespace DataTransfer.DTO
{
    public class MensagemDeRetornoNfeDTO
    {
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public string Correcao { get; set; }
    }
}

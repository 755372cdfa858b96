/*
 * Result of an API call: a success flag, a message, and the payload either as text or as a
 * MemoryStream.
 */
using System.IO;

namespace DataTransfer.DTO
{
    public class ApiResponseDTO
    {
        public bool IsSucesso { get; set; }
        public string Mensagem { get; set; }
        public string Dados { get; set; }
        public MemoryStream DadosAsStream { get; set; }
    }
}

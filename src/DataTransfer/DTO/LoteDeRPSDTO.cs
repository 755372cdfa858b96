/*
 * A batch of notes with its number, protocol, receipt time and status; Notas starts as an empty
 * list, so it is null only if reassigned.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class LoteDeRPSDTO
    {
        public int NumeroDoLote { get; set; }
        public string NumeroProtocolo { get; set; }
        public DateTime? DataRecebimento { get; set; }
        public int Situacao { get; set; }
        public List<NotaFiscalDeServicosDTO> Notas { get; set; } = new List<NotaFiscalDeServicosDTO>();
    }
}

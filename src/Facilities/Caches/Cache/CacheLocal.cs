/*
 * Process-wide static lists of IBS/CBS situation and class records. The properties cannot be
 * replaced, but any caller can add to or clear their contents.
 */
using System.Collections.Generic;
using DataTransfer.DTO;

namespace Facilities.Caches.Cache
{
    public static class CacheLocal
    {
        public static List<SituacaoTributariaIbsCbsDTO> SituacoesTributarias { get; } = new List<SituacaoTributariaIbsCbsDTO>();
        public static List<ClasseTributariaIbsCbsDTO> ClassesTributarias { get; } = new List<ClasseTributariaIbsCbsDTO>();
    }
}

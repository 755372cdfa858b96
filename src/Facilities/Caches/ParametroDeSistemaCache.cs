/*
 * Keeps system parameters as name/value strings in one static dictionary and reads them as flags.
 */
using System.Collections.Generic;

namespace Facilities.Caches
{
    public static class ParametroDeSistemaCache
    {
        public static Dictionary<string, string> Parametros { get; } = new Dictionary<string, string>();

        public static bool ValorDeParametroAsBool(string nome)
        {
            // True only when the name exists and its value parses as true, case-insensitively:
            // "True" gives true, while "yes" or a missing key gives false; a null name throws.
            return Parametros.TryGetValue(nome, out var valor) && bool.TryParse(valor, out var ativo) && ativo;
        }
    }
}

// Stand-in for the IPM NFS-e web service: a multipart POST (?eletron=1) with login,
// senha, cidade and the XML file f1. It issues and cancels invoices kept in memory
// per provider CNPJ and answers the "retorno" document of the service, whose messages
// on a cancellation come inside the entry of the cancelled document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace NFSeStandIn
{
    public static class Ipm
    {
        private class Nota
        {
            public int Numero;
            public DateTime Data;
            public string CodigoVerificador;
            public bool Cancelada;
        }

        /// <summary>
        /// Invoices exist only in this in-memory dictionary, so a restart forgets them and each
        /// provider's numbering starts again at 1, unlike IPM's service, which keeps the NFS-e it
        /// issues.
        /// </summary>
        private static readonly Dictionary<string, List<Nota>> notasPorPrestador = new Dictionary<string, List<Nota>>();

        public static void Map(WebApplication app)
        {
            app.MapPost("/ipm/", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var arquivo = form.Files["f1"];
                if (request.Query["eletron"] != "1" || arquivo == null)
                    return Results.Content(Retorno("00100 - Requisição inválida").ToString(), "text/xml");

                XElement nfse;
                using (var stream = arquivo.OpenReadStream())
                    nfse = XDocument.Load(stream).Root;

                XElement retorno;
                lock (notasPorPrestador)
                    retorno = Responde(request, form["login"], form["senha"], nfse);
                if (nfse.Element("rps") == null)
                    retorno = new XElement("retorno", new XElement("documentos", new XElement("nfse",
                        new XElement("dados", new XElement("numero", (string)nfse.Element("nf")?.Element("numero")), new XElement("serie", "1")), retorno.Element("mensagem"))));
                return Results.Content(retorno.ToString(), "text/xml");
            });
        }

        private static XElement Responde(HttpRequest request, string login, string senha, XElement nfse)
        {
            var cnpj = (string)nfse.Element("prestador")?.Element("cpfcnpj");
            if (string.IsNullOrEmpty(cnpj) || login != cnpj)
                return Retorno("00002 - Login não corresponde ao prestador " + cnpj);
            // Any non-empty senha passes here; IPM's service checks it against the provider's
            // account.
            if (string.IsNullOrEmpty(senha))
                return Retorno("00003 - Senha não informada");

            if (!notasPorPrestador.TryGetValue(cnpj, out var notas))
                notasPorPrestador[cnpj] = notas = new List<Nota>();

            if (nfse.Element("rps") != null)
            {
                if (string.IsNullOrWhiteSpace((string)nfse.Element("tomador")?.Element("nome_razao_social")))
                    return Retorno("00110 - Nome ou razão social do tomador não informado");

                var nova = new Nota { Numero = notas.Count + 1, Data = DateTime.Now };
                nova.CodigoVerificador = StandIn.CodigoDeVerificacao(cnpj, nova.Numero, nova.Data);
                notas.Add(nova);
                return Sucesso(request, cnpj, nova);
            }

            var nf = nfse.Element("nf");
            var nota = notas.FirstOrDefault(n => n.Numero.ToString() == (string)nf?.Element("numero"));
            if ((string)nf?.Element("situacao") != "C")
                return Retorno("00100 - Requisição inválida");
            if (nota == null)
                return Retorno("00201 - NFS-e " + (string)nf.Element("numero") + " não encontrada");
            if (nota.Cancelada)
                return Retorno("00202 - NFS-e " + nota.Numero + " já está cancelada");

            nota.Cancelada = true;
            return Retorno("00001 - Sucesso");
        }

        private static XElement Sucesso(HttpRequest request, string cnpj, Nota nota)
        {
            var retorno = Retorno("00001 - Sucesso");
            retorno.Add(new XElement("numero_nfse", nota.Numero),
                        new XElement("serie_nfse", "1"),
                        new XElement("data_nfse", nota.Data.ToString("dd/MM/yyyy")),
                        new XElement("hora_nfse", nota.Data.ToString("HH:mm:ss")),
                        new XElement("link_nfse", $"{request.Scheme}://{request.Host}/ipm/?cnpj={cnpj}&numero={nota.Numero}&cod={nota.CodigoVerificador}"),
                        new XElement("cod_verificador_autenticidade", nota.CodigoVerificador));
            return retorno;
        }

        private static XElement Retorno(params string[] mensagens)
        {
            return new XElement("retorno", new XElement("mensagem", mensagens.Select(m => new XElement("codigo", m))));
        }
    }
}

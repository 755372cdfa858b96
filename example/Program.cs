// Sends one invoice to the IPM stand-in, prints what came back, and cancels it.
using System;
using System.Collections.Generic;
using CalveRen.Ipm;
using DataTransfer.DTO;

// Start returns a base address, and every request below goes to that address followed by "/ipm/".
var url = NFSeStandIn.StandIn.Start();
// Company side of the calls: its document, web-service password and URL, and the municipality
// codes of its headquarters.
var empresa = new EmpresaDTO
{
    CnpjCpf = "12.345.678/0001-90",
    SenhaWebServiceNFSe = "segredo",
    UrlWebServiceNFSe = url + "/ipm/",
    EnderecoDaSede = new EnderecoDTO { CodigoTomDoMunicipio = "8179", CodigoIbgeDoMunicipio = "4204202" }
};
// One invoice of 1500 with a single ISS entry at rate 3. Emission and due dates are both today.
var nota = new NotaFiscalDeServicosDTO
{
    NumeroDoRPS = 1,
    DataDeEmissao = DateTime.Today,
    DataDeVencimento = DateTime.Today,
    NomeDoCliente = "Padaria Exemplo Ltda",
    CnpjCpfDoCliente = "98.765.432/0001-10",
    ClientePessoaJuridica = true,
    EnderecoDoCliente = "Rua das Flores",
    NumeroDoEnderecoDoCliente = "42",
    CepDoCliente = "89801-000",
    CodigoTomDoMunicipioDoCliente = "8179",
    CodigoTomDoMunicipioDePrestacao = "8179",
    CodigoDoIbgeDoMunicipioDePrestacao = "4204202",
    CodigoDoServicoISS = "17.01",
    DiscriminacaoDosServicos = "Consultoria contábil",
    ValorTotalDosServicos = 1500m,
    ValorTotalLiquido = 1500m,
    Impostos = new List<ImpostoDaNotaDTO> { new ImpostoDaNotaDTO { NomeDoImposto = "ISS", Aliquota = 3m } }
};
// Notas = { nota } calls Add on the collection the lot already holds, so LoteDeRPSDTO must create
// that collection itself.
var lote = new LoteDeRPSDTO { NumeroDoLote = 1, Notas = { nota } };

// The lines that follow print fields of lote and nota that were not set above. They are read from
// the same objects passed to this call.
NFSeIpmService.EnviaNFSe(empresa, lote);
Console.WriteLine($"Lote {lote.NumeroDoLote}: situação {lote.Situacao}, recebido em {lote.DataRecebimento:dd/MM/yyyy}");
Console.WriteLine($"NFS-e {nota.NumeroDaNota} série {nota.Serie} de {nota.DataDeEmissao:dd/MM/yyyy}, código {nota.CodigoDeVerificacao}");
Console.WriteLine($"Link: {nota.LinkNFSe}");

// Cancels through the same nota object that was sent, with the reason given as plain text.
NFSeIpmService.CancelaNota(empresa, nota, "Emitida por engano");
Console.WriteLine($"NFS-e {nota.NumeroDaNota} cancelada.");

/*
 * Maps a company and a service invoice DTO onto the nfse submission tree, writing dates and
 * amounts as text. It first picks the ISS, PIS, COFINS, IRPJ, CSLL and INSS entries from the
 * invoice's tax list by name, then builds each section in turn and attaches it to the root. A
 * missing tax becomes 0.00, exactly one service item is produced, and payment is single or a
 * single instalment depending on the due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Infra.TypeExtension;

namespace CalveRen.Ipm
{
    public class NFSeIpmEnvioBuilder
    {
        public NFSeIpmEnvio.nfse BuildNFSe(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            // FirstOrDefault leaves a tax null when no entry has that name, and the ?. with ?? 0
            // below then writes 0.00; names must match exactly, including case.
            var iss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var irpj = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");

            var rootnfse = new NFSeIpmEnvio.nfse
            {
                nfse_teste = 0
            };
            var rps = new NFSeIpmEnvio.Rps
            {
                data_emissao_recibo_provisorio = nota.DataDeEmissao.ToString("dd/MM/yyyy"),
                hora_emissao_recibo_provisorio = DateTime.Now.ToString("HH:mm:ss"),
                nro_recibo_provisorio = nota.NumeroDoRPS.Value,
                serie_recibo_provisorio = 1
            };
            rootnfse.rps = rps;

            var nf = new NFSeIpmEnvio.NF
            {
                data_fato_gerador = nota.DataDeEmissao.ToString("dd/MM/yyyy"),
                valor_cofins = (cofins?.ValorRetido ?? 0).ToString("0.00"),
                valor_contribuicao_social = (csll?.ValorRetido ?? 0).ToString("0.00"),
                valor_inss = (inss?.ValorRetido ?? 0).ToString("0.00"),
                valor_ir = (irpj?.ValorRetido ?? 0).ToString("0.00"),
                valor_pis = (pis?.ValorRetido ?? 0).ToString("0.00"),
                valor_desconto = nota.ValorDescontoCondicionado.ToString("0.00"),
                valor_total = nota.ValorTotalDosServicos.ToString("0.00")
            };
            rootnfse.nf = nf;

            var prestador = new NFSeIpmEnvio.Prestador
            {
                cidade = empresa.EnderecoDaSede.CodigoTomDoMunicipio.ToInt(),
                cpfcnpj = empresa.CnpjCpf.DesformataCnpjCpf()
            };
            rootnfse.prestador = prestador;

            var tomador = new NFSeIpmEnvio.Tomador
            {
                bairro = nota.BairroDoCliente,
                cep = nota.CepDoCliente.RemoveNonNumericChars(),
                cidade = nota.CodigoTomDoMunicipioDoCliente.ToInt(),
                complemento = nota.ComplementoDoEnderecoDoCliente,
                cpfcnpj = nota.CnpjCpfDoCliente.DesformataCnpjCpf(),
                endereco_informado = "1",
                ie = nota.InscricaoEstadualDoCliente,
                logradouro = nota.EnderecoDoCliente.Truncate(70),
                nome_razao_social = nota.NomeDoCliente,
                numero_residencia = nota.NumeroDoEnderecoDoCliente.Truncate(8),
                tipo = nota.ClientePessoaJuridica ? "J" : "F"
            };
            rootnfse.tomador = tomador;

            var itens = new List<NFSeIpmEnvio.lista>();
            var item = new NFSeIpmEnvio.lista
            {
                aliquota_item_lista_servico = (iss?.Aliquota ?? 0).ToString("0.00"),
                codigo_item_lista_servico = nota.CodigoDoServicoISS.RemoveNonNumericChars().ToInt(),
                codigo_local_prestacao_servico = nota.CodigoTomDoMunicipioDePrestacao.ToInt(),
                descritivo = nota.DiscriminacaoDosServicos,
                situacao_tributaria = nota.NaturezaTributacaoMunicipal ?? 0,
                tributa_municipio_prestador = (nota.CodigoDoIbgeDoMunicipioDePrestacao == empresa.EnderecoDaSede.CodigoIbgeDoMunicipio ? "1" : "0"),
                valor_deducao = (nota.ValorDescontoIncondicionado + nota.ValorDeducoes).ToString("0.00"),
                valor_issrf = (iss?.ValorRetido ?? 0).ToString("0.00"),
                valor_tributavel = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado - nota.ValorDeducoes).ToString("0.00")
            };
            itens.Add(item);
            rootnfse.itens = itens;

            var pagamento = new NFSeIpmEnvio.FormaPagamento
            {
                tipo_pagamento = nota.DataDeVencimento.Value == nota.DataDeEmissao ? 1 : 2,
                parcelas = nota.DataDeVencimento.Value == nota.DataDeEmissao ? null : new List<NFSeIpmEnvio.parcela>
                {
                    new NFSeIpmEnvio.parcela
                    {
                        data_vencimento = nota.DataDeVencimento.Value.ToString("dd/MM/yyyy"),
                        numero = 1,
                        valor = nota.ValorTotalLiquido.ToString("0.00")
                    }
                },
            };
            rootnfse.forma_pagamento = pagamento;

            return rootnfse;
        }
    }
}

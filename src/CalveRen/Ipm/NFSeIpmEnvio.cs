/*
 * Plain property classes nested under one container that together describe a single service
 * invoice submission. nfse is the root and holds one Rps, one NF, a Prestador, a Tomador, a list
 * of lista items and a FormaPagamento with its parcela list. None of the classes has behaviour;
 * NFSeIpmEnvioBuilder fills them, and the comments below record the formats it writes.
 */
using System.Collections.Generic;

namespace CalveRen.Ipm
{
    public class NFSeIpmEnvio
    {
        public class nfse
        {
            /// <summary>
            /// The builder always sets 0 here.
            /// </summary>
            public int nfse_teste { get; set; }
            public Rps rps { get; set; }
            public NF nf { get; set; }
            public Prestador prestador { get; set; }
            public Tomador tomador { get; set; }
            /// <summary>
            /// Named itens but holds lista objects; the builder puts exactly one item in it.
            /// </summary>
            public List<lista> itens { get; set; }
            public FormaPagamento forma_pagamento { get; set; }
        }

        public class Rps
        {
            public int nro_recibo_provisorio { get; set; }
            public int serie_recibo_provisorio { get; set; }
            /// <summary>
            /// The builder writes the note's issue date as dd/MM/yyyy here, while the hour field
            /// below gets the current clock time as HH:mm:ss.
            /// </summary>
            public string data_emissao_recibo_provisorio { get; set; }
            public string hora_emissao_recibo_provisorio { get; set; }
        }

        public class NF
        {
            public string data_fato_gerador { get; set; }
            /// <summary>
            /// Amounts are strings the builder formats with the pattern 0.00, so 1234.5 becomes
            /// 1234.50, with the decimal separator of the current culture.
            /// </summary>
            public string valor_total { get; set; }
            public string valor_desconto { get; set; }
            public string valor_ir { get; set; }
            public string valor_inss { get; set; }
            public string valor_contribuicao_social { get; set; }
            public string valor_rps { get; set; }
            public string valor_pis { get; set; }
            public string valor_cofins { get; set; }
        }

        public class Prestador
        {
            public string cpfcnpj { get; set; }
            /// <summary>
            /// cidade is an int while cpfcnpj is a string, so a document number keeps any leading
            /// zeros.
            /// </summary>
            public int cidade { get; set; }
        }

        public class Tomador
        {
            public string endereco_informado { get; set; }
            /// <summary>
            /// The builder sets J for a legal-entity customer and F otherwise, and it always sends
            /// "1" in endereco_informado.
            /// </summary>
            public string tipo { get; set; }
            public string cpfcnpj { get; set; }
            public string ie { get; set; }
            public string nome_razao_social { get; set; }
            public string logradouro { get; set; }
            public string numero_residencia { get; set; }
            public string complemento { get; set; }
            public string bairro { get; set; }
            public int cidade { get; set; }
            public string cep { get; set; }
        }

        public class lista
        {
            public string tributa_municipio_prestador { get; set; }
            public int codigo_local_prestacao_servico { get; set; }
            public int codigo_item_lista_servico { get; set; }
            public string descritivo { get; set; }
            public string aliquota_item_lista_servico { get; set; }
            public int situacao_tributaria { get; set; }
            /// <summary>
            /// The builder sets this to the services total minus the unconditional discount and the
            /// deductions; valor_deducao holds the sum of those two amounts.
            /// </summary>
            public string valor_tributavel { get; set; }
            public string valor_deducao { get; set; }
            public string valor_issrf { get; set; }
        }

        public class FormaPagamento
        {
            public int tipo_pagamento { get; set; }
            /// <summary>
            /// Null when payment is single (tipo_pagamento 1); otherwise it holds one parcela for
            /// the full net value (tipo_pagamento 2).
            /// </summary>
            public List<parcela> parcelas { get; set; }
        }

        public class parcela
        {
            public int numero { get; set; }
            public string valor { get; set; }
            public string data_vencimento { get; set; }
        }
    }
}

/*
 * A financial entry record for transfer: document, date, payee, crop year, account and status,
 * plus an optional accounting entry and an optional installment plan. Each Parcela carries its
 * number, due date and value. Nothing here checks the installments against any total.
 */
using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// A financial entry; Parcelamento is null when the entry is not split into installments.
    /// </summary>
    public class MovimentacaoFinanceiraDTO
    {
        public string CodigoDoTipoDeDocumento { get; set; }
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
        public int? IdAnoAgricola { get; set; }
        public int? IdClienteFornecedor { get; set; }
        public int? IdContaCorrente { get; set; }
        public string Natureza { get; set; }
        public string NomeFavorecido { get; set; }
        public string NumeroDoDocumento { get; set; }
        public string NumeroDoDocumentoBancario { get; set; }
        public string Situacao { get; set; }
        public LancamentoContabilDTO LancamentoContabil { get; set; }
        public DadosDoParcelamento Parcelamento { get; set; }

        public class DadosDoParcelamento
        {
            /// <summary>
            /// The class does not create Parcelas, so it is null until assigned.
            /// </summary>
            public List<Parcela> Parcelas { get; set; }
        }

        public class Parcela
        {
            public int Numero { get; set; }
            public DateTime Vencimento { get; set; }
            public decimal Valor { get; set; }
        }
    }
}

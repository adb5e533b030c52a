/*
 * A business object for one financial entry. It inherits its id, repository and change
 * notification from BasicBO. Its own properties are plain auto-properties and raise no
 * PropertyChanged; only the inherited Id and Repositorio do. Unlike the DTO, it carries a due
 * date, the company, an operation id and a value.
 */
using System;
using Domain.bo;

namespace Domain.Financeiro
{
    /// <summary>
    /// One financial entry: a receipt or a payment due on a date.
    /// </summary>
    public class MovimentacaoFinanceiraBO : BasicBO
    {
        public string CodigoDoTipoDeDocumento { get; set; }
        public DateTime Data { get; set; }
        public DateTime DataVencimento { get; set; }
        public string Descricao { get; set; }
        public int? IdAnoAgricola { get; set; }
        public int? IdClienteFornecedor { get; set; }
        public int? IdContaCorrente { get; set; }
        public int IdEmpresa { get; set; }
        public int IdOperacao { get; set; }
        public string Natureza { get; set; }
        public string NomeFavorecido { get; set; }
        public string NumeroDoDocumento { get; set; }
        public string NumeroDoDocumentoBancario { get; set; }
        public string Situacao { get; set; }
        public decimal Valor { get; set; }
    }
}

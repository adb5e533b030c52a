/*
 * A weighing record with ticket, plate, entry, exit and cancellation times, the linked item and
 * unit, and weights in whole kilograms. Every time, ticket and weight is nullable, so a weighing
 * that is still open or has no readings leaves them null.
 */
using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// A truck weighing at the farm's scale, weights in kg.
    /// </summary>
    public class PesagemDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string TipoDeMovimentacao { get; set; }
        public string PrefixoDaBalanca { get; set; }
        public int? NumeroDoTicket { get; set; }
        public string PrimeiraPlaca { get; set; }
        public DateTime? DataEHoraDaEntrada { get; set; }
        public DateTime? DataEHoraDaSaida { get; set; }
        public DateTime? DataEHoraDoCancelamento { get; set; }
        public int? IdVinculo { get; set; }
        public int? IdItemDeEstoque { get; set; }
        public string NomeDoItemDeEstoque { get; set; }
        public int? IdUnidadeDeMedida { get; set; }
        public string AbreviaturaDaUnidadeDeMedida { get; set; }
        public int? PesoNaSaida { get; set; }
        public int? PesoLiquido { get; set; }
    }
}

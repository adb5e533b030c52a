namespace Domain.dto
{
    /// <summary>
    /// One line of a service purchase order, with its gross value, discounts and the part of its
    /// expenses that is not refunded.
    /// </summary>
    public class OrdemDeCompraJMKDTO
    {
        public int IdOrdem { get; set; }
        public int IdItemDeOrdem { get; set; }
        public string NumeroDaOS { get; set; }
        public int? IdCliente { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorDosDescontos { get; set; }
        public decimal ValorNaoReembolsavel { get; set; }
    }
}

/*
 * Holds a service receipt as plain settable properties: issuing company and client, each by id and
 * name, issue and due dates, and the net total; neither date is nullable.
 */
using System;

namespace Domain.entity
{
    /// <summary>
    /// A receipt for services rendered.
    /// </summary>
    public class ReciboDeServicos
    {
        public int Id { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeVencimento { get; set; }
        public int IdEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public int IdCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public decimal ValorTotalLiquido { get; set; }
    }
}

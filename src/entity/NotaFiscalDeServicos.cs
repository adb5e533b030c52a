/*
 * Holds a service invoice as plain settable properties: issuing company, client, dates and net
 * total, plus nested revenue lines that may each name a business unit.
 */
using System;
using System.Collections.Generic;

namespace Domain.entity
{
    /// <summary>
    /// A service invoice and the revenue lines it books.
    /// </summary>
    public class NotaFiscalDeServicos
    {
        public int Id { get; set; }
        public int NumeroDaNota { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime? DataDeVencimento { get; set; }
        public int IdEmpresa { get; set; }
        public int IdCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public int? IdAnoAgricola { get; set; }
        public decimal ValorTotalLiquido { get; set; }
        /// <summary>
        /// Null until assigned, so code that loops over it must check it first.
        /// </summary>
        public List<Receita> Receitas { get; set; }

        public class Receita
        {
            public int? IdUnidadeDeNegocio { get; set; }
        }
    }
}

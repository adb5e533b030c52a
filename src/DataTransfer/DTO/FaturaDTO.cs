/*
 * An invoice record whose gross and net totals can be kept equal to the sums of its items.
 * Assigning Itens subscribes to the list's ListChanged, so adds, removals and resets recompute
 * both totals, but only while Observing is true. Turning Observing on recalculates at once;
 * turning it off leaves the last totals in place. Discounts and installments are plain lists and
 * do not affect the totals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DataTransfer.DTO
{
    /// <summary>
    /// An invoice with its items, discounts and installments. While Observing, the gross and net
    /// totals follow the items as they are added to or removed from Itens.
    /// </summary>
    public class FaturaDTO
    {
        private BindingList<Item> itens;
        private bool observing;

        public string TipoDeFatura { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeVencimentoSugerida { get; set; }
        public int IdEmpresa { get; set; }
        public int IdCliente { get; set; }
        public int? IdAnoAgricola { get; set; }
        public int? IdUnidadeDeNegocio { get; set; }
        public string NomeDaEmpresa { get; set; }
        public string NomeDoCliente { get; set; }
        public decimal ValorTotalBruto { get; set; }
        public decimal ValorTotalLiquido { get; set; }
        public BindingList<Desconto> Descontos { get; set; }
        public BindingList<Duplicata> Duplicatas { get; set; }

        public BindingList<Item> Itens
        {
            get { return itens; }
            set
            {
                itens = value;
                // The handler ignores the kind of change: any list event triggers a recalculation.
                if (itens != null) itens.ListChanged += (sender, e) => Totaliza();
                // Recomputes for the new list at once; a null list leaves the totals as they were.
                Totaliza();
            }
        }

        public bool Observing
        {
            get { return observing; }
            set
            {
                observing = value;
                Totaliza();
            }
        }

        public void AdicionaItens(IEnumerable<Item> novosItens)
        {
            // Goes through Itens, so each add raises ListChanged and a recalculation; Itens must
            // be assigned before this is called.
            foreach (var item in novosItens)
                Itens.Add(item);
        }

        private void Totaliza()
        {
            // Example: items with gross values 100 and 50 give ValorTotalBruto 150, and an empty
            // list gives 0.
            if (!observing || itens == null) return;
            ValorTotalBruto = itens.Sum(item => item.ValorBruto);
            ValorTotalLiquido = itens.Sum(item => item.ValorLiquido);
        }

        /// <summary>
        /// Item raises no change notification, so editing ValorBruto or ValorLiquido on an item
        /// already in the list does not update the totals.
        /// </summary>
        public class Item
        {
            public string Especificacao { get; set; }
            public int IdOrigem { get; set; }
            public string TipoDeOrigem { get; set; }
            public decimal Quantidade { get; set; }
            public decimal PrecoUnitario { get; set; }
            public decimal ValorBruto { get; set; }
            public decimal ValorLiquido { get; set; }
        }

        public class Desconto
        {
        }

        public class Duplicata
        {
            public string NumeroDocumento { get; set; }
            public string NumeroParcela { get; set; }
            public DateTime DataVencimento { get; set; }
            public decimal Valor { get; set; }
        }
    }
}

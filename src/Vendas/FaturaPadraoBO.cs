/*
 * Holds a standard invoice template: its name, status, revenue and commercial-discount accounts,
 * an optional freight account and business unit, and a list of discounts. Every setter compares
 * against the stored value and raises a change notification only when the value differs. Discounts
 * added through AdicionaDescontos subscribe to the template's PropertyChanged. A later change to
 * the template's Id or Repositorio is then copied into each of those discounts.
 */
using System;
using System.Collections.Generic;
using Domain.bo;

namespace Domain.Vendas
{
    public class FaturaPadraoBO : BasicBO
    {
        private string nome;
        private string situacao;
        private int idContaReceita;
        private int idContaDescontoComercial;
        private int? idContaReceitaFrete;
        private int? idUnidadeDeNegocioFrete;

        public string Nome
        {
            get { return nome; }
            set
            {
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so setting
                // 'abc' over 'ABC' notifies, but setting null over null does not.
                if (string.Equals(nome, value, StringComparison.Ordinal)) return;
                nome = value;
                onPropertyChanged(PropertyName.Nome);
            }
        }

        public string Situacao
        {
            get { return situacao; }
            set
            {
                if (string.Equals(situacao, value, StringComparison.Ordinal)) return;

                situacao = value;
                onPropertyChanged(PropertyName.Situacao);
            }
        }

        public int IdContaReceita
        {
            get { return idContaReceita; }
            set
            {
                if (idContaReceita == value) return;

                idContaReceita = value;
                onPropertyChanged(PropertyName.IdContaReceita);
            }
        }

        public int IdContaDescontoComercial
        {
            get { return idContaDescontoComercial; }
            set
            {
                if (idContaDescontoComercial == value) return;

                idContaDescontoComercial = value;
                onPropertyChanged(PropertyName.IdContaDescontoComercial);
            }
        }

        public int? IdContaReceitaFrete
        {
            get { return idContaReceitaFrete; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing an assigned account raises one notification.
                if (Nullable.Equals(idContaReceitaFrete, value)) return;
                idContaReceitaFrete = value;
                onPropertyChanged(PropertyName.IdContaReceitaFrete);
            }
        }

        public int? IdUnidadeDeNegocioFrete
        {
            get { return idUnidadeDeNegocioFrete; }
            set
            {
                if (Nullable.Equals(idUnidadeDeNegocioFrete, value)) return;
                idUnidadeDeNegocioFrete = value;
                onPropertyChanged(PropertyName.IdUnidadeDeNegocioFrete);
            }
        }

        /// <summary>
        /// Readonly, so the list instance never changes. Descontos exposes it directly, and
        /// discounts added through it instead of AdicionaDescontos are not subscribed to the
        /// template's changes.
        /// </summary>
        private readonly List<Desconto> descontos = new List<Desconto>();

        public List<Desconto> Descontos
        {
            get { return descontos; }
        }

        /// <summary>
        /// Each discount's handler is attached before the discount is listed. A discount passed
        /// twice is listed twice, and its handler then runs twice per notification. No handler is
        /// detached here, so the template's event keeps references to every discount it has added.
        /// </summary>
        public void AdicionaDescontos(IEnumerable<Desconto> novosDescontos)
        {
            foreach (var desconto in novosDescontos)
            {
                PropertyChanged += desconto.faturaPadraoPropertyChanged;
                descontos.Add(desconto);
            }
        }

        public class Desconto : BasicBO
        {
            private string nome;
            private int idFaturaPadrao;
            private int idContaContabil;
            private decimal percentagem;

            public string Nome
            {
                get { return nome; }
                set
                {
                    if (string.Equals(nome, value, StringComparison.Ordinal)) return;

                    nome = value;
                    onPropertyChanged(PropertyName.Nome);
                }
            }

            public int IdFaturaPadrao
            {
                get { return idFaturaPadrao; }
                set
                {
                    if (idFaturaPadrao == value) return;

                    idFaturaPadrao = value;
                    onPropertyChanged(PropertyName.IdFaturaPadrao);
                }
            }

            public int IdContaContabil
            {
                get { return idContaContabil; }
                set
                {
                    if (idContaContabil == value) return;

                    idContaContabil = value;
                    onPropertyChanged(PropertyName.IdContaContabil);
                }
            }

            public decimal Percentagem
            {
                get { return percentagem; }
                set
                {
                    // decimal.Equals compares numeric value, so changing 10.0 to 10.00 raises no
                    // notification.
                    if (decimal.Equals(percentagem, value)) return;

                    percentagem = value;
                    onPropertyChanged(PropertyName.Percentagem);
                }
            }

            /// <summary>
            /// Reacts only to the property names 'Id' and 'Repositorio' sent by the template; every
            /// other name is ignored. For example, when the template's Id becomes 42 and it
            /// notifies 'Id', IdFaturaPadrao becomes 42, and this discount raises its own
            /// notification if that value changed.
            /// </summary>
            public void faturaPadraoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Id":
                        IdFaturaPadrao = (sender as BasicBO).Id;
                        break;
                    case "Repositorio":
                        // The discount takes the template's current Repositorio, so both share the
                        // same repository object.
                        Repositorio = (sender as BasicBO).Repositorio;
                        break;
                }
            }
        }
    }
}

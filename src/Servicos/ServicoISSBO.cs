/*
 * Holds a code and a description as BasicBO properties whose setters call NotifyPropertyChanged
 * with a TabelaDB key only when the new string differs from the stored one.
 */
using Domain.bo;

namespace Domain.Servicos
{
    public class ServicoISSBO : BasicBO
    {
        private string codigo;
        private string descricao;

        public string Codigo
        {
            get { return this.codigo; }
            set
            {
                // The comparison is ordinal and null-safe, so case-only edits notify while null to
                // null does not.
                if (!string.Equals(codigo, value))
                {
                    codigo = value;
                    this.NotifyPropertyChanged(TabelaDB.Codigo);
                }
            }
        }
        public string Descricao
        {
            get { return this.descricao; }
            set
            {
                if (!string.Equals(descricao, value))
                {
                    descricao = value;
                    this.NotifyPropertyChanged(TabelaDB.Descricao);
                }
            }
        }

    }
}

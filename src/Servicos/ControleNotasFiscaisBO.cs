/*
 * Holds a company id, a note type and series, and the last note, RPS and RPS batch numbers as
 * BasicBO properties. Each setter compares the new value with the stored one and, only when they
 * differ, stores it and calls NotifyPropertyChanged with the matching TabelaDB key, so reassigning
 * an equal value raises nothing.
 */
using Domain.bo;

namespace Domain.Servicos
{
    public class ControleNotasFiscaisBO : BasicBO
    {
        /// <summary>
        /// The int fields start at 0, so assigning 0 to a fresh instance raises no notification.
        /// </summary>
        private int idEmpresa;
        private string tipoDeNota;
        private string serie;
        private int numeroDaUltimaNota;
        private int numeroDoUltimoRPS;
        private int numeroDoUltimoLoteDeRPS;

        public int IdEmpresa
        {
            get { return this.idEmpresa; }
            set
            {
                // This equality guard keeps repeated assignments of the same id from producing
                // notifications.
                if (idEmpresa != value)
                {
                    idEmpresa = value;
                    this.NotifyPropertyChanged(TabelaDB.IdEmpresa);
                }
            }
        }
        public string TipoDeNota
        {
            get { return this.tipoDeNota; }
            set
            {
                // The static string.Equals handles null on either side, so null to null stays
                // silent, while the ordinal, case-sensitive comparison treats "a" to "A" as a
                // change.
                if (!string.Equals(tipoDeNota, value))
                {
                    tipoDeNota = value;
                    this.NotifyPropertyChanged(TabelaDB.TipoDeNota);
                }
            }
        }
        public string Serie
        {
            get { return this.serie; }
            set
            {
                if (!string.Equals(serie, value))
                {
                    serie = value;
                    this.NotifyPropertyChanged(TabelaDB.Serie);
                }
            }
        }
        public int NumeroDaUltimaNota
        {
            get { return this.numeroDaUltimaNota; }
            set
            {
                // The value is stored as given, with no check that it is positive or larger than
                // the previous number.
                if (numeroDaUltimaNota != value)
                {
                    numeroDaUltimaNota = value;
                    this.NotifyPropertyChanged(TabelaDB.NumeroDaUltimaNota);
                }
            }
        }
        public int NumeroDoUltimoRPS
        {
            get { return this.numeroDoUltimoRPS; }
            set
            {
                if (numeroDoUltimoRPS != value)
                {
                    numeroDoUltimoRPS = value;
                    this.NotifyPropertyChanged(TabelaDB.NumeroDoUltimoRPS);
                }
            }
        }

        public int NumeroDoUltimoLoteDeRPS
        {
            get { return this.numeroDoUltimoLoteDeRPS; }
            set
            {
                if (numeroDoUltimoLoteDeRPS != value)
                {
                    // The field is stored before NotifyPropertyChanged runs, so change tracking
                    // already sees the new batch number.
                    numeroDoUltimoLoteDeRPS = value;
                    this.NotifyPropertyChanged(TabelaDB.NumeroDoUltimoLoteDeRPS);
                }
            }
        }

    }
}

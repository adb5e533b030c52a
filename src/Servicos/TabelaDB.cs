/*
 * String constants whose text equals their own names, used as property names in change events. A
 * listener that matches on these strings stops matching if a property is renamed without its
 * constant.
 */
namespace Domain.Servicos
{
    /// <summary>
    /// Property names that the service business objects report in PropertyChanged.
    /// </summary>
    public static class TabelaDB
    {
        public const string IdEmpresa = "IdEmpresa";
        public const string TipoDeNota = "TipoDeNota";
        public const string Serie = "Serie";
        public const string NumeroDaUltimaNota = "NumeroDaUltimaNota";
        public const string NumeroDoUltimoRPS = "NumeroDoUltimoRPS";
        public const string NumeroDoUltimoLoteDeRPS = "NumeroDoUltimoLoteDeRPS";
        public const string Codigo = "Codigo";
        public const string Descricao = "Descricao";
    }
}

/*
 * Property-name constants for the sales objects, each equal to its own identifier. Because they
 * are const, their values are copied into calling assemblies at compile time, so changing a value
 * requires rebuilding those callers.
 */
namespace Domain.Vendas
{
    /// <summary>
    /// Property names that the sales business objects report in PropertyChanged.
    /// </summary>
    public static class PropertyName
    {
        public const string Nome = "Nome";
        public const string Situacao = "Situacao";
        public const string IdContaReceita = "IdContaReceita";
        public const string IdContaDescontoComercial = "IdContaDescontoComercial";
        public const string IdContaReceitaFrete = "IdContaReceitaFrete";
        public const string IdUnidadeDeNegocioFrete = "IdUnidadeDeNegocioFrete";
        public const string IdFaturaPadrao = "IdFaturaPadrao";
        public const string IdContaContabil = "IdContaContabil";
        public const string Percentagem = "Percentagem";
    }
}

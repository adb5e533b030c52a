namespace Constants.Entidades
{
    /// <summary>
    /// Property names that the livestock business objects report in PropertyChanged.
    /// </summary>
    public static class Cobertura
    {
        public const string IdAnimal = "IdAnimal";
        public const string DataDaCobertura = "DataDaCobertura";
        public const string NomeDoTouro = "NomeDoTouro";
        public const string IdPesagemVacinacao = "IdPesagemVacinacao";
    }
}

namespace Constants.Entidades
{
#pragma warning disable CS8981 // the name the business objects read
    /// <summary>
    /// Property names that the livestock business objects report in PropertyChanged.
    /// </summary>
    public static class ht
    {
        public const string IdAnimal = "IdAnimal";
        public const string DataDaCobertura = "DataDaCobertura";
        public const string NomeDoTouro = "NomeDoTouro";
        public const string IdPesagemVacinacao = "IdPesagemVacinacao";
    }
}

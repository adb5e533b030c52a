namespace Constants
{
    public static class Constants
    {
        public static class NomeDeImposto
        {
            /// <summary>
            /// Taxes that a purchase note can withhold, in the order the withholdings are listed.
            /// </summary>
            public static readonly string[] NomesDeImpostosComRetencao = { "IRPJ", "PIS", "COFINS", "CSLL", "INSS" };
        }
    }
}

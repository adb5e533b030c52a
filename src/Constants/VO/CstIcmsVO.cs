/*
 * A closed set of ICMS CST codes, each a static instance that keeps its two-digit code as text.
 */
namespace Constants.VO
{
    /// <summary>
    /// ICMS tax situation codes (CST) of the NF-e.
    /// </summary>
    public class CstIcmsVO
    {
        public static readonly CstIcmsVO TributadaIntegralmente00 = new CstIcmsVO("00");
        public static readonly CstIcmsVO SubstituicaoTributaria10 = new CstIcmsVO("10");
        public static readonly CstIcmsVO BaseReduzida20 = new CstIcmsVO("20");
        public static readonly CstIcmsVO IsentaOuNaoTributadaST30 = new CstIcmsVO("30");
        public static readonly CstIcmsVO Diferimento51 = new CstIcmsVO("51");
        public static readonly CstIcmsVO CobradoAnteriormenteST60 = new CstIcmsVO("60");
        public static readonly CstIcmsVO BaseReduzidaST70 = new CstIcmsVO("70");
        public static readonly CstIcmsVO Outras90 = new CstIcmsVO("90");

        /// <summary>
        /// Private, so these eight instances are the only ones; Equals is not overridden, so two
        /// instances compare equal only by reference.
        /// </summary>
        private CstIcmsVO(string codigo)
        {
            Codigo = codigo;
        }

        public string Codigo { get; }
    }
}

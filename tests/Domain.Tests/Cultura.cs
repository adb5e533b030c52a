using System.Globalization;
using System.Runtime.CompilerServices;

namespace Domain.Tests
{
    internal static class Cultura
    {
        /// <summary>
        /// The program runs in Brazil: the NF-e factories read decimal text under pt-BR.
        /// </summary>
        [ModuleInitializer]
        internal static void UsaPortuguesDoBrasil()
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
        }
    }
}

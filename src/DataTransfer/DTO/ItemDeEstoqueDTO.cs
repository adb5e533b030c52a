/*
 * A stock item record with its crop, its unit of measure (abbreviation and an optional factor to
 * kilograms) and its stock group's two optional account ids. All members are plain data.
 */
namespace DataTransfer.DTO
{
    public class ItemDeEstoqueDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int? IdCultura { get; set; }
        public int? IdUnidade { get; set; }
        public UnidadeDeMedida Unidade { get; set; }
        public GrupoDeEstoque Grupo { get; set; }

        public class UnidadeDeMedida
        {
            public int Id { get; set; }
            public string Abreviatura { get; set; }
            public decimal? FatorDeConversaoParaKg { get; set; }
        }

        public class GrupoDeEstoque
        {
            public int? IdContaContabil { get; set; }
            public int? IdCustoDespesa { get; set; }
        }
    }
}

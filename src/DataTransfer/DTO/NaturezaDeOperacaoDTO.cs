/*
 * A nature-of-operation record: an id and its description text.
 */
namespace DataTransfer.DTO
{
    public class NaturezaDeOperacaoDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}

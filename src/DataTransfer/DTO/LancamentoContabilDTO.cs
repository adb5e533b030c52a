/*
 * An accounting entry record that holds only the company id.
 */
namespace DataTransfer.DTO
{
    public class LancamentoContabilDTO
    {
        public int IdEmpresa { get; set; }
    }
}

namespace DataTransfer.DTO
{
    /// <summary>
    /// How a note line's value is charged to a company's accounts.
    /// </summary>
    public class ClassificacaoContabilDTO
    {
        public int IdEmpresa { get; set; }
        public decimal Valor { get; set; }
    }
}

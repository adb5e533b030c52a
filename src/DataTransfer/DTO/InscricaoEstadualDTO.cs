namespace DataTransfer.DTO
{
    /// <summary>
    /// A state registration of the company, with the series of the notes it issues.
    /// </summary>
    public class InscricaoEstadualDTO
    {
        public int Id { get; set; }
        public string Numero { get; set; }
        public string Descricao { get; set; }
        public string SerieNF { get; set; }
    }
}

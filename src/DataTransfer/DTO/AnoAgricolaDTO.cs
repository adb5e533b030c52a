using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// A crop year: the dates it runs between, both included.
    /// </summary>
    public class AnoAgricolaDTO
    {
        public int Id { get; set; }
        public string AnoFormatado { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
    }
}

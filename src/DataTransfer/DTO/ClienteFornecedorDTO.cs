/*
 * A plain record of a client or supplier: name, trade name, tax id and state registration, with no
 * logic.
 */
namespace DataTransfer.DTO
{
    public class ClienteFornecedorDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string CpfCnpj { get; set; }
        public string InscricaoEstadual { get; set; }
    }
}

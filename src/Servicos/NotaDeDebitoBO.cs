using DataTransfer.DTO;
using Domain.bo;

namespace Domain.Servicos
{
    /// <summary>
    /// A debit note that a company issues to a client for services.
    /// </summary>
    public class NotaDeDebitoBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public EmpresaDTO Empresa { get; set; }
        public int IdCliente { get; set; }
        public ClienteFornecedorDTO Cliente { get; set; }
        public decimal ValorTotal { get; set; }
    }
}

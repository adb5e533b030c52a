/*
 * A plain record of a company with its names, status, activity, NF-e municipality and service
 * series, and an address list. The nested Endereco has no members, and Enderecos stays null until
 * it is set.
 */
using Infra.Type;

namespace DataTransfer.DTO
{
    public class EmpresaDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public bool Ativa { get; set; }
        public string Natureza { get; set; }
        public string AtividadePrincipal { get; set; }
        public string MunicipioNFe { get; set; }
        public string SerieNFServicos { get; set; }
        public ExtendedBindingList<Endereco> Enderecos { get; set; }

        public class Endereco
        {
        }
    }
}

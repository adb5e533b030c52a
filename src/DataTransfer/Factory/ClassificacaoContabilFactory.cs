using DataTransfer.DTO;

namespace DataTransfer.Factory
{
    public class ClassificacaoContabilFactory
    {
        /// <summary>
        /// An empty classification, to be filled in once the line's company and value are known.
        /// </summary>
        public ClassificacaoContabilDTO Cria()
        {
            return new ClassificacaoContabilDTO();
        }

        public ClassificacaoContabilDTO CriaClassificacao(int idEmpresa, decimal valor)
        {
            return new ClassificacaoContabilDTO { IdEmpresa = idEmpresa, Valor = valor };
        }
    }
}

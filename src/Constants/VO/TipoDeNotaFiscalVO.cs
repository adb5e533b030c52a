namespace Constants.VO
{
    /// <summary>
    /// Direction of a fiscal note, with the ids of the NF-e's tpNF: 0 inbound, 1 outbound.
    /// </summary>
    public class TipoDeNotaFiscalVO
    {
        public static readonly TipoDeNotaFiscalVO Entrada = new TipoDeNotaFiscalVO(0);
        public static readonly TipoDeNotaFiscalVO Saida = new TipoDeNotaFiscalVO(1);

        private TipoDeNotaFiscalVO(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

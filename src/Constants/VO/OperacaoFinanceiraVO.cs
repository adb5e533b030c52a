/*
 * Two fixed instances, receipt with id 1 and payment with id 2; the private constructor allows no
 * others.
 */
namespace Constants.VO
{
    /// <summary>
    /// Direction of a financial entry.
    /// </summary>
    public class OperacaoFinanceiraVO
    {
        public static readonly OperacaoFinanceiraVO Recebimento = new OperacaoFinanceiraVO(1);
        public static readonly OperacaoFinanceiraVO Pagamento = new OperacaoFinanceiraVO(2);

        private OperacaoFinanceiraVO(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

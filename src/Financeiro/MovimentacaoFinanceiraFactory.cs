/*
 * Splits one installment-bearing financial movement DTO into one MovimentacaoFinanceiraBO per
 * installment, copying the shared fields from the source and taking due date and value from each
 * installment.
 */
using Constants.VO;
using Infra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Financeiro
{
    public class MovimentacaoFinanceiraFactory
    {
        public List<MovimentacaoFinanceiraBO> CriaMovimentacaoParcelada(DataTransfer.DTO.MovimentacaoFinanceiraDTO movimentacaoDeOrigem)
        {
            // Only a null Parcelamento is rejected; an empty Parcelas list passes and yields an
            // empty result.
            if (movimentacaoDeOrigem.Parcelamento == null)
                throw new Exception("A movimentação não é parcelada!");

            var retorno = new List<MovimentacaoFinanceiraBO>();

            // Output order follows Parcelas order; each installment's label uses its own Numero,
            // not its position.
            foreach(var parcela in movimentacaoDeOrigem.Parcelamento.Parcelas)
            {
                // Descricao appends number and total count, e.g. "ADUBO" with installment 2 of 3
                // becomes "ADUBO PARC.2/3"; IdOperacao is Recebimento only when Natureza is
                // exactly "ENTRADA", otherwise Pagamento; LancamentoContabil must be non-null for
                // IdEmpresa to be read.
                var newMov = new MovimentacaoFinanceiraBO()
                {
                    CodigoDoTipoDeDocumento = movimentacaoDeOrigem.CodigoDoTipoDeDocumento,
                    Data = movimentacaoDeOrigem.Data,
                    DataVencimento = parcela.Vencimento,
                    Descricao = string.Format("{0} PARC.{1}/{2}", movimentacaoDeOrigem.Descricao, parcela.Numero, movimentacaoDeOrigem.Parcelamento.Parcelas.Count),
                    IdAnoAgricola = movimentacaoDeOrigem.IdAnoAgricola,
                    IdClienteFornecedor = movimentacaoDeOrigem.IdClienteFornecedor,
                    IdContaCorrente = movimentacaoDeOrigem.IdContaCorrente,
                    IdEmpresa = movimentacaoDeOrigem.LancamentoContabil.IdEmpresa,
                    IdOperacao = movimentacaoDeOrigem.Natureza == "ENTRADA" ? OperacaoFinanceiraVO.Recebimento.Id : OperacaoFinanceiraVO.Pagamento.Id,
                    Natureza = movimentacaoDeOrigem.Natureza,
                    NomeFavorecido = movimentacaoDeOrigem.NomeFavorecido,
                    NumeroDoDocumento = movimentacaoDeOrigem.NumeroDoDocumento,
                    NumeroDoDocumentoBancario = movimentacaoDeOrigem.NumeroDoDocumentoBancario,
                    Situacao = movimentacaoDeOrigem.Situacao,
                    Valor = parcela.Valor
                };
                retorno.Add(newMov);
            }

            return retorno;
        }
    }
}

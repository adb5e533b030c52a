/*
 * Tests MovimentacaoFinanceiraFactory.CriaMovimentacaoParcelada, which splits one
 * installment-based financial entry into one MovimentacaoFinanceiraBO per installment.
 * Movimentacao builds the source DTO with fixed header data and one installment per given value.
 * The tests check that each movement copies the header and takes its description suffix, due date
 * and value from its own installment. They also check that "ENTRADA" maps to a receipt and any
 * other nature to a payment, and that an entry without installment data is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using Domain.Financeiro;
using Xunit;

namespace Domain.Tests
{
    public class MovimentacaoFinanceiraFactoryTests
    {
        /// <summary>
        /// Installment i (counting from 0) gets Numero i + 1 and falls due on the 10th of month 2 +
        /// i in 2026; for example, values 300 and 200 give installments 1 and 2, due on February 10
        /// and March 10.
        /// </summary>
        private static MovimentacaoFinanceiraDTO Movimentacao(string natureza, params decimal[] valores)
        {
            return new MovimentacaoFinanceiraDTO
            {
                Descricao = "ADUBO",
                Natureza = natureza,
                Data = new DateTime(2026, 1, 10),
                NumeroDoDocumento = "123",
                IdContaCorrente = 4,
                LancamentoContabil = new LancamentoContabilDTO { IdEmpresa = 8 },
                Parcelamento = new MovimentacaoFinanceiraDTO.DadosDoParcelamento
                {
                    Parcelas = valores.Select((valor, i) => new MovimentacaoFinanceiraDTO.Parcela { Numero = i + 1, Vencimento = new DateTime(2026, 2 + i, 10), Valor = valor }).ToList()
                }
            };
        }

        [Fact]
        public void SplitsAnEntryIntoOneMovementPerInstallment()
        {
            // Two installments give descriptions "ADUBO PARC.1/2" and "ADUBO PARC.2/2": the base
            // description, then the installment number over the installment count.
            List<MovimentacaoFinanceiraBO> parcelas = new MovimentacaoFinanceiraFactory().CriaMovimentacaoParcelada(Movimentacao("ENTRADA", 300m, 200m));

            Assert.Equal(new[] { "ADUBO PARC.1/2", "ADUBO PARC.2/2" }, parcelas.Select(p => p.Descricao));
            Assert.Equal(new[] { new DateTime(2026, 2, 10), new DateTime(2026, 3, 10) }, parcelas.Select(p => p.DataVencimento));
            Assert.Equal(new[] { 300m, 200m }, parcelas.Select(p => p.Valor));
            Assert.All(parcelas, p =>
            {
                Assert.Equal(OperacaoFinanceiraVO.Recebimento.Id, p.IdOperacao);
                // IdEmpresa comes from the entry's LancamentoContabil, not from a field of the
                // entry itself.
                Assert.Equal(8, p.IdEmpresa);
                Assert.Equal(new DateTime(2026, 1, 10), p.Data);
                Assert.Equal("123", p.NumeroDoDocumento);
                Assert.Equal(4, p.IdContaCorrente);
            });
        }

        [Fact]
        public void OtherNaturesArePaymentsAndAnEntryWithoutInstallmentsIsRefused()
        {
            var factory = new MovimentacaoFinanceiraFactory();

            Assert.Equal(OperacaoFinanceiraVO.Pagamento.Id, factory.CriaMovimentacaoParcelada(Movimentacao("SAÍDA", 50m)).Single().IdOperacao);

            var semParcelamento = Movimentacao("ENTRADA");
            // With no values the helper already gives an empty installment list, so Parcelamento
            // is set to null to test the missing-data case.
            semParcelamento.Parcelamento = null;
            // The factory throws a plain Exception, which Assert.Throws requires as the exact
            // type.
            Assert.Equal("A movimentação não é parcelada!", Assert.Throws<Exception>(() => factory.CriaMovimentacaoParcelada(semParcelamento)).Message);
        }
    }
}

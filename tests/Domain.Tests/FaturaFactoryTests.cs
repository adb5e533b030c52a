/*
 * Tests FaturaFactory, which builds one FaturaDTO invoice from debit notes, from a service note or
 * from a service receipt. Each test builds its source objects in memory, calls one Cria overload
 * and checks the invoice's header, items and installments (duplicatas). The source types lead to
 * different items and due dates: debit notes give one item per note and one installment due today,
 * while service notes and receipts give a single item and one installment due on their own due
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.entity;
using Domain.Servicos;
using Domain.Vendas;
using Xunit;

namespace Domain.Tests
{
    public class FaturaFactoryTests
    {
        [Fact]
        public void InvoiceFromDebitNotesHasOneItemPerNoteAndOneInstallmentOfTheTotal()
        {
            var empresa = new EmpresaDTO { RazaoSocial = "Fazenda Boa Vista Ltda" };
            var cliente = new ClienteFornecedorDTO { Nome = "Cooperativa" };
            var notas = new[]
            {
                new NotaDeDebitoBO { Id = 1, IdEmpresa = 2, IdCliente = 3, Empresa = empresa, Cliente = cliente, ValorTotal = 100m },
                new NotaDeDebitoBO { Id = 5, IdEmpresa = 2, IdCliente = 3, Empresa = empresa, Cliente = cliente, ValorTotal = 250m }
            };

            // The totals trace as 100 + 250 = 350 for gross and net value, and that sum is also
            // the value of the single installment.
            FaturaDTO fatura = new FaturaFactory().Cria(notas);

            Assert.Equal(new[] { 1, 5 }, fatura.Itens.Select(i => i.IdOrigem));
            // The text is the document kind in capitals, then the note's label and Id, then " - "
            // and the client's name.
            Assert.Equal("NOTA DE DÉBITO Nota de Débito 5 - Cooperativa", fatura.Itens[1].Especificacao);
            Assert.Equal(250m, fatura.Itens[1].ValorLiquido);
            Assert.Equal("Fazenda Boa Vista Ltda", fatura.NomeDaEmpresa);
            Assert.Equal(350m, fatura.ValorTotalBruto);
            Assert.Equal(350m, fatura.ValorTotalLiquido);
            var duplicata = Assert.Single(fatura.Duplicatas);
            Assert.Equal("1/1", duplicata.NumeroParcela);
            Assert.Equal(350m, duplicata.Valor);
            // DateTime.Today is read again when the assert runs, so the check depends on the test
            // and the factory running on the same day.
            Assert.Equal(DateTime.Today, duplicata.DataVencimento);
        }

        [Fact]
        public void InvoiceFromServiceNoteIsDueOnTheNotesDueDate()
        {
            // Two revenue lines with business units 6 and 9 show which one the invoice takes.
            var nota = new NotaFiscalDeServicos
            {
                Id = 40,
                NumeroDaNota = 7,
                NomeDoCliente = "Cooperativa",
                DataDeEmissao = new DateTime(2026, 4, 1),
                DataDeVencimento = new DateTime(2026, 5, 1),
                ValorTotalLiquido = 980m,
                Receitas = new List<NotaFiscalDeServicos.Receita> { new NotaFiscalDeServicos.Receita { IdUnidadeDeNegocio = 6 }, new NotaFiscalDeServicos.Receita { IdUnidadeDeNegocio = 9 } }
            };

            FaturaDTO fatura = new FaturaFactory().Cria(nota);

            // The invoice takes the business unit of the first revenue line, 6, and ignores the
            // second.
            Assert.Equal(6, fatura.IdUnidadeDeNegocio);
            Assert.Equal(980m, fatura.ValorTotalBruto);
            var item = Assert.Single(fatura.Itens);
            // The note number 7 is zero-padded to three digits in the item text, "007", but not in
            // the installment's document number "NF 7".
            Assert.Equal("NOTA FISCAL DE SERVIÇOS 007 - Cooperativa", item.Especificacao);
            Assert.Equal(40, item.IdOrigem);
            var duplicata = Assert.Single(fatura.Duplicatas);
            Assert.Equal("NF 7", duplicata.NumeroDocumento);
            // A service note's installment has an empty installment number instead of "1/1".
            Assert.Equal("", duplicata.NumeroParcela);
            Assert.Equal(new DateTime(2026, 5, 1), duplicata.DataVencimento);
            Assert.Equal(980m, duplicata.Valor);
        }

        [Fact]
        public void InvoiceFromServiceReceiptTakesTheInstallmentFromTheObservedTotal()
        {
            var recibo = new ReciboDeServicos
            {
                Id = 12,
                NomeDoCliente = "Cooperativa",
                DataDeEmissao = new DateTime(2026, 4, 1),
                DataDeVencimento = new DateTime(2026, 4, 30),
                ValorTotalLiquido = 1234.56m
            };

            // The second argument, 3, becomes the invoice's IdAnoAgricola.
            FaturaDTO fatura = new FaturaFactory().Cria(recibo, 3);

            Assert.Equal(3, fatura.IdAnoAgricola);
            // The receipt Id 12 is padded to "012" in the item text, the same way as the service
            // note number.
            Assert.Equal("RECIBO DE SERVIÇOS 012 - Cooperativa", Assert.Single(fatura.Itens).Especificacao);
            Assert.Equal(1234.56m, fatura.ValorTotalBruto);
            Assert.Equal(1234.56m, fatura.ValorTotalLiquido);
            var duplicata = Assert.Single(fatura.Duplicatas);
            Assert.Equal(1234.56m, duplicata.Valor);
            Assert.Equal(new DateTime(2026, 4, 30), duplicata.DataVencimento);
        }
    }
}

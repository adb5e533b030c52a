using System;
using System.Linq;
using DataTransfer.DTO;
using Domain.dto;
using Domain.factory;
using Xunit;

namespace Domain.Tests
{
    public class NotaFiscalDeCompraFactoryTests
    {
        private static readonly string[] NomesDasRetencoes = { "IRPJ", "PIS", "COFINS", "CSLL", "INSS" };

        [Fact]
        public void PurchaseNoteFromReceptionWeighingHasOneItemInTheProductsUnit()
        {
            var ano = new AnoAgricolaDTO { Id = 3, AnoFormatado = "2025/2026" };

            NotaFiscalDeCompraDTO nota = new NotaFiscalDeCompraFactory().Cria(PesagemDeTeste.Finalizada("Recepção"), PesagemDeTeste.Soja(), ano);

            Assert.Equal(new DateTime(2026, 3, 10), nota.DataDeEntrada);
            Assert.Equal(new DateTime(2026, 3, 10), nota.DataDeEmissao);
            Assert.Equal(77, nota.IdPesagem);
            Assert.Equal("Soja - caminhão 1", nota.DescricaoDaPesagem);
            Assert.Equal(3, nota.IdAnoAgricola);
            Assert.Equal("2025/2026", nota.NomeDoAnoAgricola);
            var item = Assert.Single(nota.Itens);
            Assert.Equal(500m, item.Quantidade);
            Assert.Equal("SC", item.AbreviaturaDaUnidade);
            Assert.Equal(60m, item.FatorDeConversaoParaKg);
            Assert.Equal("SOJA EM GRÃOS", item.Especificacoes);
            Assert.NotNull(item.ClassificacaoContabil);
            Assert.Equal(NomesDasRetencoes, nota.Retencoes.Itens.Select(r => r.Nome));
            Assert.All(nota.Retencoes.Itens, r => Assert.Equal(0m, r.Valor));
        }

        [Fact]
        public void ReceptionWeighingIsRefusedByTheFirstRuleItBreaks()
        {
            var factory = new NotaFiscalDeCompraFactory();
            var pesagem = new PesagemDTO { TipoDeMovimentacao = "Expedição", DataEHoraDoCancelamento = DateTime.Today, IdVinculo = 9 };
            var soja = PesagemDeTeste.Soja();
            ItemDeEstoqueDTO item = null;
            Func<string> erro = () => Assert.Throws<Exception>(() => factory.Cria(pesagem, item, null)).Message;

            Assert.Equal("Produto não informado!", erro());
            pesagem.IdItemDeEstoque = 5;
            Assert.Equal("Cadastro do produto não encontrado!", erro());
            item = new ItemDeEstoqueDTO();
            Assert.Equal("Cadastro da unidade de medida não encontrado!", erro());
            item.Unidade = new ItemDeEstoqueDTO.UnidadeDeMedida();
            Assert.Equal("Unidade de medida do produto não possui fator de conversão para kg!", erro());
            item = soja;
            Assert.Equal("Operação não permitida para este tipo de movimentação!", erro());
            pesagem.TipoDeMovimentacao = "Recepção";
            Assert.Equal("Operação não permitida para pesagem cancelada!", erro());
            pesagem.DataEHoraDoCancelamento = null;
            pesagem.DataEHoraDaEntrada = DateTime.Today;
            Assert.Equal("PesagemDTO ainda não finalizada!", erro());
            pesagem.DataEHoraDaSaida = DateTime.Today;
            Assert.Equal("PesagemDTO já vinculada a outro documento!", erro());
        }

        private static OrdemDeCompraJMKDTO Ordem()
        {
            return new OrdemDeCompraJMKDTO { IdOrdem = 20, IdItemDeOrdem = 21, NumeroDaOS = "OS-88", IdCliente = 4, ValorBruto = 1000m, ValorDosDescontos = 50m, ValorNaoReembolsavel = 120m };
        }

        [Fact]
        public void LineFromServiceOrderIsNetOfDiscountsAndClassifiedForTheNotesCompany()
        {
            var nota = new NotaFiscalDeCompraDTO { Id = 30, IdEmpresa = 8 };

            NotaFiscalDeCompraDTO.Item item = new NotaFiscalDeCompraFactory().CriaItem(Ordem(), nota, PesagemDeTeste.Soja());

            Assert.Equal(1m, item.Quantidade);
            Assert.Equal(1000m, item.Valor);
            Assert.Equal(1000m, item.ValorUnitario);
            Assert.Equal(50m, item.ValorDesconto);
            Assert.Equal(950m, item.ValorLiquido);
            Assert.Equal(30, item.IdNota);
            Assert.Equal(21, item.IdItemDeOrdemDeCompra);
            Assert.Equal("OS-88", item.NumeroDoPedido);
            Assert.Equal(110, item.IdContaEstoque);
            Assert.Equal(410, item.IdContaCustoDespesa);
            Assert.Equal(8, item.ClassificacaoContabil.IdEmpresa);
            Assert.Equal(950m, item.ClassificacaoContabil.Valor);
        }

        [Fact]
        public void NonRefundableExpenseLineCarriesTheNonRefundableValue()
        {
            var nota = new NotaFiscalDeCompraDTO { Id = 30, IdEmpresa = 8 };

            NotaFiscalDeCompraDTO.Item item = new NotaFiscalDeCompraFactory().CriaItemDeDespesaNaoReembolsavel(Ordem(), nota, PesagemDeTeste.Soja());

            Assert.Equal("DESPESAS NÃO REEMBOLSÁVEIS SOJA EM GRÃOS", item.Especificacoes);
            Assert.Equal(1m, item.Quantidade);
            Assert.Equal(120m, item.Valor);
            Assert.Equal(120m, item.ValorLiquido);
            Assert.Equal(0m, item.ValorDesconto);
            Assert.Equal(8, item.ClassificacaoContabil.IdEmpresa);
            Assert.Equal(120m, item.ClassificacaoContabil.Valor);
        }
    }
}

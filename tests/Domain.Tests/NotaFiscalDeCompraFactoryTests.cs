/*
 * Tests NotaFiscalDeCompraFactory, which builds NotaFiscalDeCompraDTO purchase notes and their
 * items from three sources: a weighing record, a service order, and an imported NF-e object graph.
 * The weighing tests check a note from a finished reception weighing, then the order in which a
 * weighing is refused, one broken rule at a time. The service-order tests check a product line and
 * a non-refundable expense line. The NF-e tests run one scenario for each schema version built by
 * NFeDeTeste, passing the result through Importa. They check header fields, per-item taxes,
 * withholdings, the direction of the note and the refusal of notes from the test environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.dto;
using Domain.factory;
using Xunit;

namespace Domain.Tests
{
    public class NotaFiscalDeCompraFactoryTests
    {
        /// <summary>
        /// The withholdings are expected under these five names, in this order, for both
        /// weighing-based and NF-e-based notes.
        /// </summary>
        private static readonly string[] NomesDasRetencoes = { "IRPJ", "PIS", "COFINS", "CSLL", "INSS" };

        [Fact]
        public void PurchaseNoteFromReceptionWeighingHasOneItemInTheProductsUnit()
        {
            var ano = new AnoAgricolaDTO { Id = 3, AnoFormatado = "2025/2026" };

            NotaFiscalDeCompraDTO nota = new NotaFiscalDeCompraFactory().Cria(PesagemDeTeste.Finalizada("Recepção"), PesagemDeTeste.Soja(), ano);

            // The values 2026-03-10, 77 and "Soja - caminhão 1" are those carried by the
            // PesagemDeTeste fixtures; both the entry date and the issue date take the weighing's
            // date.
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
            // A note from a weighing still lists all five withholdings, each with value zero.
            Assert.All(nota.Retencoes.Itens, r => Assert.Equal(0m, r.Valor));
        }

        [Fact]
        public void ReceptionWeighingIsRefusedByTheFirstRuleItBreaks()
        {
            var factory = new NotaFiscalDeCompraFactory();
            // The weighing starts out breaking every rule at once, and the steps below repair one
            // rule at a time, so each assert shows which check the factory applies next.
            var pesagem = new PesagemDTO { TipoDeMovimentacao = "Expedição", DataEHoraDoCancelamento = DateTime.Today, IdVinculo = 9 };
            var soja = PesagemDeTeste.Soja();
            ItemDeEstoqueDTO item = null;
            // The lambda captures the variables pesagem and item, so every later reassignment or
            // change is seen by the next call to erro().
            Func<string> erro = () => Assert.Throws<Exception>(() => factory.Cria(pesagem, item, null)).Message;

            Assert.Equal("Produto não informado!", erro());
            pesagem.IdItemDeEstoque = 5;
            Assert.Equal("Cadastro do produto não encontrado!", erro());
            item = new ItemDeEstoqueDTO();
            Assert.Equal("Cadastro da unidade de medida não encontrado!", erro());
            item.Unidade = new ItemDeEstoqueDTO.UnidadeDeMedida();
            Assert.Equal("Unidade de medida do produto não possui fator de conversão para kg!", erro());
            item = soja;
            // Once the product and its unit are valid, the checks move to the weighing itself:
            // movement type, then cancellation, then completion, then any existing link.
            Assert.Equal("Operação não permitida para este tipo de movimentação!", erro());
            pesagem.TipoDeMovimentacao = "Recepção";
            Assert.Equal("Operação não permitida para pesagem cancelada!", erro());
            pesagem.DataEHoraDoCancelamento = null;
            pesagem.DataEHoraDaEntrada = DateTime.Today;
            Assert.Equal("PesagemDTO ainda não finalizada!", erro());
            pesagem.DataEHoraDaSaida = DateTime.Today;
            // This last check fails because IdVinculo is 9: the weighing is already linked to
            // another document.
            Assert.Equal("PesagemDTO já vinculada a outro documento!", erro());
        }

        private static OrdemDeCompraJMKDTO Ordem()
        {
            // Gross value 1000, discounts 50 and non-refundable value 120, so a product line nets
            // 950 and the expense line carries 120.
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
            // The net value is 1000 − 50 = 950, with quantity 1, so the unit value equals the
            // gross value.
            Assert.Equal(950m, item.ValorLiquido);
            Assert.Equal(30, item.IdNota);
            Assert.Equal(21, item.IdItemDeOrdemDeCompra);
            Assert.Equal("OS-88", item.NumeroDoPedido);
            // Accounts 110 and 410 are set neither on the order nor on the note, so they come from
            // the stock item passed as the third argument.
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

            // The text is the prefix "DESPESAS NÃO REEMBOLSÁVEIS" followed by the product's
            // description.
            Assert.Equal("DESPESAS NÃO REEMBOLSÁVEIS SOJA EM GRÃOS", item.Especificacoes);
            Assert.Equal(1m, item.Quantidade);
            Assert.Equal(120m, item.Valor);
            Assert.Equal(120m, item.ValorLiquido);
            Assert.Equal(0m, item.ValorDesconto);
            Assert.Equal(8, item.ClassificacaoContabil.IdEmpresa);
            Assert.Equal(120m, item.ClassificacaoContabil.Valor);
        }

        /// <summary>
        /// The supplier data match the NF-e emitter, and registration 987654321 matches the
        /// recipient's IE. The two agricultural years let the issue date pick one of them.
        /// </summary>
        private static NotaFiscalDeCompraDTO Importa(object nfe)
        {
            var empresa = new EmpresaDTO { Id = 8 };
            var fornecedor = new ClienteFornecedorDTO { Id = 14, Nome = "Agro Insumos SA", NomeFantasia = "Agro", CpfCnpj = "11222333000181", InscricaoEstadual = "123456789" };
            var anos = new List<AnoAgricolaDTO>
            {
                new AnoAgricolaDTO { Id = 1, AnoFormatado = "2024/2025", DataInicial = new DateTime(2024, 7, 1), DataFinal = new DateTime(2025, 6, 30) },
                new AnoAgricolaDTO { Id = 2, AnoFormatado = "2025/2026", DataInicial = new DateTime(2025, 7, 1), DataFinal = new DateTime(2026, 6, 30) }
            };
            // The InscricaoEstadualDTO passed here, Id 2, is the one the tests expect back as
            // IdInscricaoEstadual.
            return new NotaFiscalDeCompraFactory().Cria(nfe, empresa, fornecedor, anos, new InscricaoEstadualDTO { Id = 2, Numero = "987654321" });
        }

        [Theory]
        [InlineData("200")]
        [InlineData("310")]
        [InlineData("400")]
        public void PurchaseNoteFromNFe(string versao)
        {
            NotaFiscalDeCompraDTO nota = Importa(NFeDeTeste.Nota(versao, itens: 2, duplicatas: 1, entrada: true));

            Assert.Equal("ENTRADA", nota.TipoDeOperacao);
            Assert.Equal("55", nota.CodigoDocumentoFiscalIcms);
            Assert.Equal(new DateTime(2026, 3, 15), nota.DataDeEmissao);
            Assert.Equal(new DateTime(2026, 3, 15), nota.DataDeEntrada);
            // With a single installment, the due date is that installment's date, 2026-04-15.
            Assert.Equal(new DateTime(2026, 4, 15), nota.DataDeVencimento);
            Assert.Equal(1234, nota.NumeroNotaFiscal);
            Assert.Equal("1", nota.SerieNotaFiscal);
            // On an entry note, the emitter's state, SP, becomes the destination and the
            // recipient's state, MT, the origin.
            Assert.Equal("SP", nota.SiglaDoEstadoDeDestino);
            Assert.Equal("MT", nota.SiglaDoEstadoDeOrigem);
            Assert.Equal(NFeDeTeste.Chave, nota.ChaveDeAcesso);
            Assert.Equal("Venda de Produção", nota.NaturezaDaOperacao);
            Assert.Equal("Pedido 88", nota.InformacoesComplementares);
            Assert.Equal(1, nota.ModalidadeFrete);
            Assert.Equal(14, nota.IdFornecedor);
            Assert.Equal(2, nota.IdInscricaoEstadual);
            // The issue date 2026-03-15 falls between 2025-07-01 and 2026-06-30, so the second
            // agricultural year, Id 2, is chosen.
            Assert.Equal(2, nota.IdAnoAgricola);
            Assert.Equal("2025/2026", nota.NomeDoAnoAgricola);

            Assert.Equal(2, nota.Itens.Count);
            var a = nota.Itens[0];
            // The fixture's unit " sc " comes back trimmed and in capitals as "SC".
            Assert.Equal("SC", a.AbreviaturaDaUnidade);
            Assert.Equal(5101, a.CfopEntrada);
            // An entry note fills only the incoming CFOP; the outgoing test shows the reverse.
            Assert.Null(a.CfopSaida);
            Assert.Equal(10m, a.Quantidade);
            Assert.Equal(1000m, a.Valor);
            Assert.Equal(("00", 1000m, 12m, 120m), (a.CstIcmsOrigem, a.ValorBcIcms, a.AliquotaIcms, a.ValorIcms));
            Assert.Equal(50m, a.ValorIpi);
            Assert.Equal(("01", 1000m, 1.65m, 16.50m), (a.CstPis, a.ValorBcPis, a.AliquotaPis, a.ValorPis));
            Assert.Equal(("01", 1000m, 7.60m, 76m), (a.CstCofins, a.ValorBcCofins, a.AliquotaCofins, a.ValorCofins));
            // Item A has freight 30, discount 20 and IPI 50, which gives 30 − 20 + 50 = 60 added
            // to the product value of 1000, for a net value of 1060.
            Assert.Equal(60m, a.ValorAcrescimosEDescontos);
            Assert.Equal(1060m, a.ValorLiquido);
            Assert.Equal(1060m, a.ClassificacaoContabil.Valor);
            Assert.Equal(8, a.ClassificacaoContabil.IdEmpresa);

            var b = nota.Itens[1];
            Assert.Equal(("10", 36m), (b.CstIcmsOrigem, b.ValorIcms));
            Assert.Equal((300m, 18m, 18m), (b.ValorBcIcmsSt, b.AliquotaIcmsSt, b.ValorIcmsSt));
            Assert.Equal(0m, b.ValorIpi);
            Assert.Equal(("99", 200m, 0.65m, 1.30m), (b.CstPis, b.ValorBcPis, b.AliquotaPis, b.ValorPis));
            Assert.Equal(("99", 200m, 3m, 6m), (b.CstCofins, b.ValorBcCofins, b.AliquotaCofins, b.ValorCofins));
            // Item B has ICMS ST 18, insurance 5 and other costs 2.50, so 18 + 5 + 2.50 = 25.50
            // added to 200 gives a net value of 225.50.
            Assert.Equal(25.50m, b.ValorAcrescimosEDescontos);
            Assert.Equal(225.50m, b.ValorLiquido);
            Assert.Equal(225.50m, b.ClassificacaoContabil.Valor);

            Assert.Equal(NomesDasRetencoes, nota.Retencoes.Itens.Select(r => r.Nome));
            // The values follow vIRRF, vRetPIS, vRetCOFINS, vRetCSLL and vRetPrev from the
            // fixture's retTrib block, in the order of NomesDasRetencoes.
            Assert.Equal(new[] { 15m, 6.50m, 30m, 10m, 11m }, nota.Retencoes.Itens.Select(r => r.Valor));
        }

        [Theory]
        [InlineData("200")]
        [InlineData("310")]
        [InlineData("400")]
        public void OutgoingNFeSwapsTheStatesAndIsRefusedFromTheTestEnvironment(string versao)
        {
            var nfe = NFeDeTeste.Nota(versao, itens: 1, duplicatas: 2);

            NotaFiscalDeCompraDTO nota = Importa(nfe);
            Assert.Equal("SAÍDA", nota.TipoDeOperacao);
            Assert.Equal(("MT", "SP"), (nota.SiglaDoEstadoDeDestino, nota.SiglaDoEstadoDeOrigem));
            Assert.Equal((null, 5101), (nota.Itens[0].CfopEntrada, nota.Itens[0].CfopSaida));
            // With two installments, the expected due date is the issue date, not the date of
            // either installment.
            Assert.Equal(new DateTime(2026, 3, 15), nota.DataDeVencimento);

            // dynamic reaches the ide object without naming the version-specific class; the same
            // graph is then imported again with a different environment value.
            NFeDeTeste.Define(((dynamic)nfe).ide, "tpAmb", "Item2");
            Assert.Equal("Nota fiscal emitida em ambiente de homologação!", Assert.Throws<Exception>(() => Importa(nfe)).Message);
        }

        [Fact]
        public void AnotherTypeOfDocumentIsNotSupported()
        {
            // A plain string is not an NF-e object, so the message names its runtime type,
            // System.String.
            Assert.Equal("XML versão System.String não suportada!", Assert.Throws<Exception>(() => Importa("<NFe/>")).Message);
        }
    }
}

/*
 * Tests the factory that builds outgoing invoice records (NotaFiscalDeSaidaDTO), by two routes.
 * The first route turns a finished shipment weighing into a note. The second imports an electronic
 * invoice in layout versions 200, 310 and 400, matching its registration and operation nature
 * against local lists. Each route has a success case that checks field by field how values are
 * carried over. Each also has a refusal case that pins down the exception messages and the order
 * in which the checks run.
 */
using System;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using Domain.factory;
using Xunit;

namespace Domain.Tests
{
    public class NotaFiscalDeSaidaFactoryTests
    {
        [Fact]
        public void OutgoingNoteFromShipmentWeighingHasOneItemAndOneVolume()
        {
            var tipo = new TipoDeNotaFiscalDeSaidaVO();
            var empresa = new EmpresaDTO { Id = 8, Nome = "Fazenda Boa Vista" };
            var inscricao = new InscricaoEstadualDTO { Id = 2, Numero = "123456789", Descricao = "Sede" };

            // No nature-of-operation argument is passed. The weighing fixture is a shipment
            // ("Expedição"), the only movement type the refusal test shows being accepted.
            NotaFiscalDeSaidaDTO nota = new NotaFiscalDeSaidaFactory().Cria(PesagemDeTeste.Finalizada("Expedição"), empresa, "1", inscricao, null, PesagemDeTeste.Soja(), tipo);

            Assert.Same(tipo, nota.Tipo);
            Assert.Equal(TipoDeNotaFiscalVO.Saida.Id, nota.TipoDeNotaFiscal);
            // The issue date is the date part of the weighing's exit time, and the weighing
            // timestamp is the exit time itself, not the entry time.
            Assert.Equal(new DateTime(2026, 3, 10), nota.DataDeEmissao);
            Assert.Equal(new DateTime(2026, 3, 10, 9, 30, 0), nota.DataEHoraDaPesagem);
            Assert.Equal(8, nota.IdEmpresa);
            Assert.Equal("123456789", nota.NumeroDaInscricaoEstadual);
            Assert.Null(nota.IdAnoAgricola);
            // Ticket number and first plate are copied straight from the weighing fixture.
            Assert.Equal(1501, nota.NumeroDoTicketDePesagem);
            Assert.Equal("ABC1D23", nota.PrimeiraPlacaDoVeiculo);
            var item = Assert.Single(nota.Itens);
            // Quantity is the weighing's net kilograms (30000), not converted by the item's 60
            // kg-per-unit factor.
            Assert.Equal(30000m, item.Quantidade);
            Assert.Equal(0m, item.ValorTotal);
            // 110 is the stock group's IdContaContabil, and 3 is the item's own unit, not the
            // weighing's unit 2.
            Assert.Equal(110, item.IdContaDeEstoque);
            Assert.Equal(3, item.IdUnidadeDeMedidaParaArmazenagem);
            var volume = Assert.Single(nota.Volumes);
            // The volume holds gross 45000 from PesoNaSaida and net 30000 from PesoLiquido, with
            // kind "KG".
            Assert.Equal(30000, volume.Quantidade);
            Assert.Equal(45000m, volume.PesoBruto);
            Assert.Equal(30000m, volume.PesoLiquido);
            Assert.Equal("KG", volume.Especie);
        }

        [Fact]
        public void ShipmentWeighingIsRefusedByTheFirstRuleItBreaks()
        {
            // Each step below fixes exactly one broken rule, so the next message proves the order
            // in which the factory validates.
            var factory = new NotaFiscalDeSaidaFactory();
            var pesagem = new PesagemDTO { TipoDeMovimentacao = "Recepção", DataEHoraDoCancelamento = DateTime.Today, IdVinculo = 9 };
            EmpresaDTO empresa = null;
            ItemDeEstoqueDTO item = null;
            // The lambda captures empresa and item as variables, so reassigning them later changes
            // what each erro() call passes.
            Func<string> erro = () => Assert.Throws<Exception>(() => factory.Cria(pesagem, empresa, "1", null, null, item, null)).Message;

            Assert.Equal("Cadastro da empresa não encontrado!", erro());
            empresa = new EmpresaDTO();
            Assert.Equal("Produto não informado!", erro());
            pesagem.IdItemDeEstoque = 5;
            Assert.Equal("Cadastro do produto não encontrado!", erro());
            item = PesagemDeTeste.Soja();
            Assert.Equal("Operação não permitida para este tipo de movimentação!", erro());
            pesagem.TipoDeMovimentacao = "Expedição";
            Assert.Equal("Operação não permitida para pesagem cancelada!", erro());
            pesagem.DataEHoraDoCancelamento = null;
            pesagem.DataEHoraDaSaida = DateTime.Today;
            // Setting only the exit time still counts as unfinished; the next message appears only
            // once an entry time is also set.
            Assert.Equal("PesagemDTO ainda não finalizada!", erro());
            pesagem.DataEHoraDaEntrada = DateTime.Today;
            // IdVinculo 9, set at construction, is the last rule left once all earlier checks
            // pass.
            Assert.Equal("PesagemDTO já vinculada a outro documento!", erro());
        }

        /// <summary>
        /// Both entries share a number but differ in series. The success test expects the one with
        /// series "1", so the match ignores the dots and uses the series.
        /// </summary>
        private static readonly InscricaoEstadualDTO[] Inscricoes =
        {
            new InscricaoEstadualDTO { Id = 1, Numero = "123.456.789", SerieNF = "2", Descricao = "Filial" },
            new InscricaoEstadualDTO { Id = 2, Numero = "123.456.789", SerieNF = "1", Descricao = "Sede" }
        };

        /// <summary>
        /// The second description has stray spaces and lower case, yet the import matches it (id
        /// 6). The error message shows "Venda de Produção", so matching is trimmed and
        /// case-insensitive.
        /// </summary>
        private static readonly NaturezaDeOperacaoDTO[] Naturezas =
        {
            new NaturezaDeOperacaoDTO { Id = 5, Descricao = "Remessa" },
            new NaturezaDeOperacaoDTO { Id = 6, Descricao = " venda de produção " }
        };

        private static NotaFiscalDeSaidaDTO Importa(object nfe, InscricaoEstadualDTO[] inscricoes, NaturezaDeOperacaoDTO[] naturezas)
        {
            // Casting to dynamic defers overload choice to run time, so the Cria overload is
            // picked from the actual type NFeDeTeste.Nota returns for the version.
            return new NotaFiscalDeSaidaFactory().Cria((dynamic)nfe, new TipoDeNotaFiscalDeSaidaVO(), inscricoes, naturezas);
        }

        [Theory]
        [InlineData("200")]
        [InlineData("310")]
        [InlineData("400")]
        public void OutgoingNoteFromNFe(string versao)
        {
            NotaFiscalDeSaidaDTO nota = Importa(NFeDeTeste.Nota(versao, itens: 3, duplicatas: 2), Inscricoes, Naturezas);

            Assert.Equal(TipoDeNotaFiscalVO.Saida.Id, nota.TipoDeNotaFiscal);
            Assert.Equal(new DateTime(2026, 3, 15), nota.DataDeEmissao);
            Assert.Equal(new DateTime(2026, 3, 16), nota.DataDeSaida);
            Assert.Equal("1234", nota.NumeroNotaFiscal);
            Assert.Equal(NFeDeTeste.Chave, nota.ChaveDeAcesso);
            Assert.Equal(("11222333000181", "123456789", "Agro Insumos SA"), (nota.CnpjCpfDaEmpresa, nota.NumeroDaInscricaoEstadual, nota.NomeDaEmpresa));
            Assert.Equal(("44555666000199", "Fazenda Boa Vista", "987654321"), (nota.CnpjCpfDoCliente, nota.NomeDoCliente, nota.NumeroDaInscricaoEstadualDoCliente));
            Assert.Equal((2, "Sede"), (nota.IdInscricaoEstadual, nota.DescricaoDaInscricaoEstadual));
            Assert.Equal(6, nota.IdNaturezaDeOperacao);

            // Two duplicates become installments numbered "001" and "002", kept in the note's
            // order.
            Assert.Equal(new[] { "001", "002" }, nota.Duplicatas.Select(d => d.NumeroParcela));
            Assert.Equal(new[] { new DateTime(2026, 4, 15), new DateTime(2026, 5, 15) }, nota.Duplicatas.Select(d => d.DataVencimento));
            Assert.Equal(new[] { 600m, 700m }, nota.Duplicatas.Select(d => d.Valor));
            var volume = Assert.Single(nota.Volumes);
            Assert.Equal((3, "SACOS", 151.50m, 150m), (volume.Quantidade, volume.Especie, volume.PesoBruto, volume.PesoLiquido));

            // Items keep their source order, which the per-item tax arrays below rely on.
            Assert.Equal(new[] { "A", "B", "C" }, nota.Itens.Select(i => i.CodigoDoItem));
            Assert.Equal(new[] { 5101, 5102, 5405 }, nota.Itens.Select(i => i.CfopSaida));
            Assert.Equal(new[] { 10m, 4m, 2m }, nota.Itens.Select(i => i.Quantidade));
            Assert.Equal(new[] { 120m, 36m, 0m }, nota.Itens.Select(i => i.ValorIcms));
            Assert.Equal(new[] { 0m, 18m, 0m }, nota.Itens.Select(i => i.ValorIcmsSt));
            Assert.Equal(new[] { 50m, 0m, 0m }, nota.Itens.Select(i => i.ValorIpi));
            Assert.Equal(new[] { 16.50m, 1.30m, 0m }, nota.Itens.Select(i => i.ValorPis));
            Assert.Equal(new[] { 76m, 6m, 0m }, nota.Itens.Select(i => i.ValorCofins));
            Assert.Equal(new[] { 60m, 25.50m, 0m }, nota.Itens.Select(i => i.ValorAcrescimosEDescontos));
            Assert.Equal(new[] { 1060m, 225.50m, 15m }, nota.Itens.Select(i => i.ValorLiquido));
        }

        [Theory]
        [InlineData("200")]
        [InlineData("310")]
        [InlineData("400")]
        public void NFeIsRefusedWithoutProductionRegistrationOrOperation(string versao)
        {
            var nfe = NFeDeTeste.Nota(versao, itens: 1, duplicatas: 0);

            Assert.Equal("Inscrição estadual 123456789 não encontrada ou série cadastrada para a inscrição é diferente da que consta na nota!",
                Assert.Throws<Exception>(() => Importa(nfe, Inscricoes.Take(1).ToArray(), Naturezas)).Message);
            Assert.Equal("Natureza de operação Venda de Produção não encontrada!",
                Assert.Throws<Exception>(() => Importa(nfe, Inscricoes, Naturezas.Take(1).ToArray())).Message);

            // Changes the environment field in the parsed note's ide section. With complete lists,
            // the test then expects the homologação refusal.
            NFeDeTeste.Define(((dynamic)nfe).ide, "tpAmb", "Item2");
            Assert.Equal("Nota fiscal emitida em ambiente de homologação não pode ser importada!",
                Assert.Throws<Exception>(() => Importa(nfe, Inscricoes, Naturezas)).Message);
        }
    }
}

using System;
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

            NotaFiscalDeSaidaDTO nota = new NotaFiscalDeSaidaFactory().Cria(PesagemDeTeste.Finalizada("Expedição"), empresa, "1", inscricao, null, PesagemDeTeste.Soja(), tipo);

            Assert.Same(tipo, nota.Tipo);
            Assert.Equal(TipoDeNotaFiscalVO.Saida.Id, nota.TipoDeNotaFiscal);
            Assert.Equal(new DateTime(2026, 3, 10), nota.DataDeEmissao);
            Assert.Equal(new DateTime(2026, 3, 10, 9, 30, 0), nota.DataEHoraDaPesagem);
            Assert.Equal(8, nota.IdEmpresa);
            Assert.Equal("123456789", nota.NumeroDaInscricaoEstadual);
            Assert.Null(nota.IdAnoAgricola);
            Assert.Equal(1501, nota.NumeroDoTicketDePesagem);
            Assert.Equal("ABC1D23", nota.PrimeiraPlacaDoVeiculo);
            var item = Assert.Single(nota.Itens);
            Assert.Equal(30000m, item.Quantidade);
            Assert.Equal(0m, item.ValorTotal);
            Assert.Equal(110, item.IdContaDeEstoque);
            Assert.Equal(3, item.IdUnidadeDeMedidaParaArmazenagem);
            var volume = Assert.Single(nota.Volumes);
            Assert.Equal(30000, volume.Quantidade);
            Assert.Equal(45000m, volume.PesoBruto);
            Assert.Equal(30000m, volume.PesoLiquido);
            Assert.Equal("KG", volume.Especie);
        }

        [Fact]
        public void ShipmentWeighingIsRefusedByTheFirstRuleItBreaks()
        {
            var factory = new NotaFiscalDeSaidaFactory();
            var pesagem = new PesagemDTO { TipoDeMovimentacao = "Recepção", DataEHoraDoCancelamento = DateTime.Today, IdVinculo = 9 };
            EmpresaDTO empresa = null;
            ItemDeEstoqueDTO item = null;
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
            Assert.Equal("PesagemDTO ainda não finalizada!", erro());
            pesagem.DataEHoraDaEntrada = DateTime.Today;
            Assert.Equal("PesagemDTO já vinculada a outro documento!", erro());
        }
    }
}

/*
 * Tests the change notifications and serialization of the cattle, service and sales business
 * objects. Each setter on these objects raises PropertyChanged with its own name, and only when
 * the new value differs from the stored one. Avisos records those names around a block of
 * assignments, so every test compares a list of names with what a block should raise. The tests
 * also cover how each setter compares values, a DataContractSerializer round trip of CoberturaBO,
 * and how a FaturaPadraoBO passes its Id and Repositorio down to the discounts it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Domain.Pecuaria;
using Domain.Servicos;
using Domain.Vendas;
using Xunit;

namespace Domain.Tests
{
    public class BusinessObjectTests
    {
        /// <summary>
        /// Returns the property names raised while altera runs, in the order they were raised, or
        /// an empty list when nothing is raised.
        /// </summary>
        private static List<string> Avisos(INotifyPropertyChanged bo, Action altera)
        {
            var nomes = new List<string>();
            // The handler is a variable so that the same delegate can be removed after altera
            // runs.
            PropertyChangedEventHandler handler = (sender, e) => nomes.Add(e.PropertyName);
            bo.PropertyChanged += handler;
            altera();
            // Unsubscribing keeps later assignments in the same test from adding names to a list
            // that has already been returned.
            bo.PropertyChanged -= handler;
            return nomes;
        }

        [Fact]
        public void SettersReportEachChangedPropertyByNameAndStaySilentOnEqualValues()
        {
            var cobertura = new CoberturaBO();
            Action alteraCobertura = () =>
            {
                cobertura.Id = 7;
                cobertura.IdAnimal = 3;
                cobertura.DataDaCobertura = new DateTime(2026, 3, 1);
                cobertura.NomeDoTouro = "Netuno";
                cobertura.IdPesagemVacinacao = 9;
                cobertura.Repositorio = "repo";
            };
            // One name for each setter, in assignment order, shows that each changed property
            // raises exactly one event and no other property is raised with it.
            Assert.Equal(new[] { "Id", "IdAnimal", "DataDaCobertura", "NomeDoTouro", "IdPesagemVacinacao", "Repositorio" }, Avisos(cobertura, alteraCobertura));
            // The second run assigns the same values again, so every setter sees equal values and
            // raises nothing.
            Assert.Empty(Avisos(cobertura, alteraCobertura));

            var controle = new ControleNotasFiscaisBO();
            Action alteraControle = () =>
            {
                controle.IdEmpresa = 1;
                controle.TipoDeNota = "NFS";
                controle.Serie = "A";
                controle.NumeroDaUltimaNota = 10;
                controle.NumeroDoUltimoRPS = 11;
                controle.NumeroDoUltimoLoteDeRPS = 12;
            };
            Assert.Equal(new[] { "IdEmpresa", "TipoDeNota", "Serie", "NumeroDaUltimaNota", "NumeroDoUltimoRPS", "NumeroDoUltimoLoteDeRPS" }, Avisos(controle, alteraControle));
            Assert.Empty(Avisos(controle, alteraControle));

            var servico = new ServicoISSBO();
            Action alteraServico = () => { servico.Codigo = "14.01"; servico.Descricao = "Manutenção"; };
            Assert.Equal(new[] { "Codigo", "Descricao" }, Avisos(servico, alteraServico));
            Assert.Empty(Avisos(servico, alteraServico));

            var fatura = new FaturaPadraoBO();
            Action alteraFatura = () =>
            {
                fatura.Nome = "Padrão";
                fatura.Situacao = "ATIVA";
                fatura.IdContaReceita = 1;
                fatura.IdContaDescontoComercial = 2;
                fatura.IdContaReceitaFrete = 3;
                fatura.IdUnidadeDeNegocioFrete = 4;
            };
            Assert.Equal(new[] { "Nome", "Situacao", "IdContaReceita", "IdContaDescontoComercial", "IdContaReceitaFrete", "IdUnidadeDeNegocioFrete" }, Avisos(fatura, alteraFatura));
            Assert.Empty(Avisos(fatura, alteraFatura));

            var desconto = new FaturaPadraoBO.Desconto();
            Action alteraDesconto = () =>
            {
                desconto.Nome = "Pontualidade";
                desconto.IdFaturaPadrao = 5;
                desconto.IdContaContabil = 6;
                desconto.Percentagem = 2.5m;
            };
            Assert.Equal(new[] { "Nome", "IdFaturaPadrao", "IdContaContabil", "Percentagem" }, Avisos(desconto, alteraDesconto));
            Assert.Empty(Avisos(desconto, alteraDesconto));
        }

        [Fact]
        public void EqualityFollowsEachSettersComparison()
        {
            var cobertura = new CoberturaBO { DataDaCobertura = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Local), NomeDoTouro = "netuno" };
            // The two dates differ only in Kind, and DateTime equality compares ticks and ignores
            // Kind, so the setter treats them as equal.
            Assert.Empty(Avisos(cobertura, () => cobertura.DataDaCobertura = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc)));
            // A new CoberturaBO already holds null in IdPesagemVacinacao, so assigning null is no
            // change.
            Assert.Empty(Avisos(cobertura, () => cobertura.IdPesagemVacinacao = null));
            // "netuno" to "Netuno" raises an event, so the name comparison is case-sensitive.
            Assert.Equal(new[] { "NomeDoTouro" }, Avisos(cobertura, () => cobertura.NomeDoTouro = "Netuno"));

            var servico = new ServicoISSBO();
            // A new ServicoISSBO holds null in Codigo, so null raises nothing, while the empty
            // string that follows counts as a change.
            Assert.Empty(Avisos(servico, () => servico.Codigo = null));
            Assert.Equal(new[] { "Codigo" }, Avisos(servico, () => servico.Codigo = ""));

            var desconto = new FaturaPadraoBO.Desconto { Percentagem = 10.0m };
            // Decimal equality ignores scale, so 10.00m equals 10.0m and the setter stays silent.
            Assert.Empty(Avisos(desconto, () => desconto.Percentagem = 10.00m));
        }

        [Fact]
        public void CoberturaRoundTripsThroughDataContractSerializer()
        {
            var original = new CoberturaBO { Id = 4, IdAnimal = 12, DataDaCobertura = new DateTime(2026, 5, 20), NomeDoTouro = "Trovão", IdPesagemVacinacao = 33 };
            var serializer = new DataContractSerializer(typeof(CoberturaBO));
            var stream = new MemoryStream();
            // The stream must be rewound to the start before ReadObject, or the reader would begin
            // at the end of the written data.
            serializer.WriteObject(stream, original);
            stream.Position = 0;

            // Repositorio is left out of both the setup and the checks, so this test covers only
            // the five data fields.
            var copia = (CoberturaBO)serializer.ReadObject(stream);

            Assert.Equal(4, copia.Id);
            Assert.Equal(12, copia.IdAnimal);
            Assert.Equal(new DateTime(2026, 5, 20), copia.DataDaCobertura);
            Assert.Equal("Trovão", copia.NomeDoTouro);
            Assert.Equal(33, copia.IdPesagemVacinacao);
        }

        [Fact]
        public void DiscountsFollowTheirTemplatesIdAndRepository()
        {
            var fatura = new FaturaPadraoBO();
            var descontos = new[] { new FaturaPadraoBO.Desconto(), new FaturaPadraoBO.Desconto() };
            var repositorio = new object();

            // The discounts are added before Id and Repositorio are set, so the asserts show that
            // the later setters update discounts already in the list.
            fatura.AdicionaDescontos(descontos);
            fatura.Id = 42;
            fatura.Repositorio = repositorio;

            // The sequences are compared element by element, so the two discount instances must
            // come back in the order they were added.
            Assert.Equal(descontos, fatura.Descontos);
            Assert.All(descontos, d => Assert.Equal(42, d.IdFaturaPadrao));
            Assert.All(descontos, d => Assert.Same(repositorio, d.Repositorio));
        }
    }
}

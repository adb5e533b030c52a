/*
 * Builds the weighing and stock item fixtures shared by the factory tests.
 */
using System;
using DataTransfer.DTO;

namespace Domain.Tests
{
    internal static class PesagemDeTeste
    {
        /// <summary>
        /// A finished, uncancelled, unlinked weighing of 30,000 kg net of soy.
        /// </summary>
        internal static PesagemDTO Finalizada(string tipoDeMovimentacao)
        {
            // Entry and exit times are both set, with no cancellation time and no IdVinculo, so
            // this weighing passes every check that the refusal test triggers when the type is
            // "Expedição".
            return new PesagemDTO
            {
                Id = 77,
                Descricao = "Soja - caminhão 1",
                TipoDeMovimentacao = tipoDeMovimentacao,
                PrefixoDaBalanca = "B1",
                NumeroDoTicket = 1501,
                PrimeiraPlaca = "ABC1D23",
                IdItemDeEstoque = 5,
                NomeDoItemDeEstoque = "SOJA EM GRÃOS",
                IdUnidadeDeMedida = 2,
                AbreviaturaDaUnidadeDeMedida = "KG",
                DataEHoraDaEntrada = new DateTime(2026, 3, 10, 8, 0, 0),
                DataEHoraDaSaida = new DateTime(2026, 3, 10, 9, 30, 0),
                PesoNaSaida = 45000,
                PesoLiquido = 30000
            };
        }

        /// <summary>
        /// Id 5 matches the weighing's IdItemDeEstoque. The group's IdContaContabil 110 and unit 3
        /// are the values the note item is expected to carry.
        /// </summary>
        internal static ItemDeEstoqueDTO Soja()
        {
            return new ItemDeEstoqueDTO
            {
                Id = 5,
                Nome = "SOJA EM GRÃOS",
                IdCultura = 1,
                IdUnidade = 3,
                Unidade = new ItemDeEstoqueDTO.UnidadeDeMedida { Id = 3, Abreviatura = "SC", FatorDeConversaoParaKg = 60m },
                Grupo = new ItemDeEstoqueDTO.GrupoDeEstoque { IdContaContabil = 110, IdCustoDespesa = 410 }
            };
        }
    }
}

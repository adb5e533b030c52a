/*
 * An outgoing note record whose item, installment and volume lists are created with the object and
 * can only be filled, not replaced; referenced notes stay null until assigned. Each Item works out
 * its own amounts. Calcula sets the gross total from quantity and unit price, then the additions
 * less discount, then the net value. The two partial methods can also be called alone when the
 * total is already known. Nothing here sums the items into a note total.
 */
using System;
using System.Collections.Generic;
using Constants.VO;

namespace DataTransfer.DTO
{
    /// <summary>
    /// An outgoing note: header, installments, volumes and lines with their taxes.
    /// </summary>
    public class NotaFiscalDeSaidaDTO
    {
        public TipoDeNotaFiscalDeSaidaVO Tipo { get; set; }
        public int TipoDeNotaFiscal { get; set; }
        public string NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string ChaveDeAcesso { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeSaida { get; set; }
        public int IdEmpresa { get; set; }
        public string CnpjCpfDaEmpresa { get; set; }
        public string NomeDaEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public string NumeroDaInscricaoEstadual { get; set; }
        public string DescricaoDaInscricaoEstadual { get; set; }
        public string CnpjCpfDoCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public string NumeroDaInscricaoEstadualDoCliente { get; set; }
        public int IdNaturezaDeOperacao { get; set; }
        public string DescricaoNaturezaDeOperacao { get; set; }
        public int? IdAnoAgricola { get; set; }
        public string NomeDoAnoAgricola { get; set; }
        public int? IdPesagem { get; set; }
        public string PrefixoDaBalanca { get; set; }
        public int? NumeroDoTicketDePesagem { get; set; }
        public DateTime? DataEHoraDaPesagem { get; set; }
        public string PrimeiraPlacaDoVeiculo { get; set; }
        /// <summary>
        /// Getter-only and initialized, so Itens is never null, and callers add to it rather than
        /// assign it.
        /// </summary>
        public List<Item> Itens { get; } = new List<Item>();
        public List<Duplicata> Duplicatas { get; } = new List<Duplicata>();
        public List<Volume> Volumes { get; } = new List<Volume>();
        public List<NotaReferenciada> NotasReferenciadas { get; set; }

        public class Duplicata
        {
            public string NumeroParcela { get; set; }
            public DateTime DataVencimento { get; set; }
            public decimal Valor { get; set; }
        }

        public class Volume
        {
            /// <summary>
            /// Every volume field is nullable, so a volume can leave out its count, kind or
            /// weights.
            /// </summary>
            public int? Quantidade { get; set; }
            public string Especie { get; set; }
            public decimal? PesoBruto { get; set; }
            public decimal? PesoLiquido { get; set; }
        }

        public class NotaReferenciada
        {
        }

        public class Item
        {
            public int? IdItem { get; set; }
            public string CodigoDoItem { get; set; }
            public string NomeDoItemDeEstoque { get; set; }
            public string Especificacoes { get; set; }
            public int? IdCultura { get; set; }
            public int? IdContaDeEstoque { get; set; }
            public int? IdUnidadeDeMedida { get; set; }
            public int? IdUnidadeDeMedidaParaArmazenagem { get; set; }
            public string AbreviaturaDaUnidadeDeMedida { get; set; }
            public int CfopSaida { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            public decimal ValorTotal { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal ValorIcmsSt { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal ValorPis { get; set; }
            public decimal ValorPisSt { get; set; }
            public decimal ValorCofins { get; set; }
            public decimal ValorCofinsSt { get; set; }
            public decimal ValorAcrescimosEDescontos { get; set; }
            public decimal ValorLiquido { get; set; }

            /// <summary>
            /// IPI, ICMS ST, freight, insurance and other expenses, less the discount.
            /// </summary>
            public void CalculaValorAcrescimosEDescontos()
            {
                // Example: IPI 50, ICMS ST 0, freight 30, insurance 0, other expenses 0 and
                // discount 25 give 55.
                ValorAcrescimosEDescontos = ValorIpi + ValorIcmsSt + ValorFrete + ValorSeguro + ValorOutrasDespesas - ValorDesconto;
            }

            public void CalculaValorLiquido()
            {
                // Uses whatever ValorAcrescimosEDescontos holds, so call
                // CalculaValorAcrescimosEDescontos first if its inputs changed. Example: a total
                // of 1000 plus 55 gives 1055.
                ValorLiquido = ValorTotal + ValorAcrescimosEDescontos;
            }

            /// <summary>
            /// Total from quantity and unit price, then the additions and the net value.
            /// </summary>
            public void Calcula()
            {
                // Overwrites any ValorTotal set before. Example: 40 × 12.50 = 500; decimal
                // multiplication keeps every digit and does not round to cents.
                ValorTotal = Quantidade * ValorUnitario;
                // Order matters: the net value reads the total and the additions that the two
                // lines before it have just set.
                CalculaValorAcrescimosEDescontos();
                CalculaValorLiquido();
            }
        }
    }
}

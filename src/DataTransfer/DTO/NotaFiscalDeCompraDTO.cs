/*
 * A purchase note record with its header, supplier and crop-year fields, its lines with
 * quantities, taxes and accounting classification, and the taxes withheld. Two methods work over
 * Retencoes: ExtraiRetencao finds a withholding by exact name, and MergeRetencoes pads the list
 * with zero entries for names still missing, so each expected tax can be read afterwards. Both
 * need Retencoes and its Itens to be set, since neither creates them. Itens, NotasReferenciadas
 * and the accounting entry also start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Type;

namespace DataTransfer.DTO
{
    /// <summary>
    /// A purchase note: header, supplier, lines with their taxes, and the taxes withheld.
    /// </summary>
    public class NotaFiscalDeCompraDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// IdEmpresa is nullable here, while IdFornecedor and IdAnoAgricola are not and read 0 when
        /// unset.
        /// </summary>
        public int? IdEmpresa { get; set; }
        public EmpresaDTO Empresa { get; set; }
        public string TipoDeOperacao { get; set; }
        public string CodigoDocumentoFiscalIcms { get; set; }
        /// <summary>
        /// An int, unlike the outgoing note, which keeps its number as text.
        /// </summary>
        public int NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NaturezaDaOperacao { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeEntrada { get; set; }
        public DateTime DataDeVencimento { get; set; }
        public string SiglaDoEstadoDeOrigem { get; set; }
        public string SiglaDoEstadoDeDestino { get; set; }
        public int IdFornecedor { get; set; }
        public string NomeDoFornecedor { get; set; }
        public string NomeFantasiaDoFornecedor { get; set; }
        public string CnpjCpfDoFornecedor { get; set; }
        public string InscricaoEstadualDoFornecedor { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public string NumeroDaInscricaoEstadual { get; set; }
        public int IdAnoAgricola { get; set; }
        public string NomeDoAnoAgricola { get; set; }
        public int ModalidadeFrete { get; set; }
        public string InformacoesComplementares { get; set; }
        public int? IdPesagem { get; set; }
        public string DescricaoDaPesagem { get; set; }
        /// <summary>
        /// ExtendedBindingList raises ListChanged on each add, so bound views see lines as they are
        /// added.
        /// </summary>
        public ExtendedBindingList<Item> Itens { get; set; }
        public RetencoesDeImpostos Retencoes { get; set; }
        public List<NotaReferenciada> NotasReferenciadas { get; set; }
        public LancamentoContabilDTO LancamentoContabil { get; set; }

        /// <summary>
        /// Adds a zero withholding for each named tax that the note does not list yet.
        /// </summary>
        public void MergeRetencoes(IEnumerable<string> nomesDeImpostos)
        {
            // Example: if the list holds PIS 6.50 and the names are IRPJ, PIS, COFINS, CSLL and
            // INSS, PIS keeps 6.50 and the other four are appended at the end as 0, in the order
            // given.
            foreach (var nome in nomesDeImpostos)
            {
                // Matching is exact and case-sensitive, so "pis" would add a second entry beside
                // "PIS". A name repeated in the input is added only once, because the second
                // lookup finds the first entry.
                if (ExtraiRetencao(nome) == null)
                    Retencoes.Itens.Add(new Retencao { Nome = nome, Valor = 0m });
            }
        }

        /// <summary>
        /// The withholding of the named tax, or null when the note has none.
        /// </summary>
        public Retencao ExtraiRetencao(string nome)
        {
            // If the list holds the same name twice, the first match wins.
            return Retencoes.Itens.FirstOrDefault(r => r.Nome == nome);
        }

        public class RetencoesDeImpostos
        {
            /// <summary>
            /// Kept in insertion order: existing entries first, then those that MergeRetencoes
            /// appends.
            /// </summary>
            public List<Retencao> Itens { get; set; }
        }

        public class Retencao
        {
            public string Nome { get; set; }
            public decimal Valor { get; set; }
        }

        public class NotaReferenciada
        {
        }

        /// <summary>
        /// One line of the note. Its values are kept as given; unlike the outgoing note's item, no
        /// method here relates Quantidade, ValorUnitario, Valor and ValorLiquido.
        /// </summary>
        public class Item
        {
            public int Id { get; set; }
            public int IdNota { get; set; }
            public int? IdItem { get; set; }
            public int? IdCliente { get; set; }
            public string NomeDoItemDeEstoque { get; set; }
            public string Especificacoes { get; set; }
            public string Destino { get; set; }
            public int? IdUnidade { get; set; }
            public string AbreviaturaDaUnidade { get; set; }
            public decimal? FatorDeConversaoParaKg { get; set; }
            public int? IdContaEstoque { get; set; }
            public int? IdContaCustoDespesa { get; set; }
            public int? IdOrdemDeCompra { get; set; }
            public int? IdItemDeOrdemDeCompra { get; set; }
            public int IdMoedaDaOrdemDeCompra { get; set; }
            public string NumeroDoPedido { get; set; }
            public decimal ValorUnitarioMedioDaOrdemDeCompra { get; set; }
            public decimal ValorNaoReembolsavel { get; set; }
            /// <summary>
            /// Both CFOPs are nullable, so a line can carry either, both or neither.
            /// </summary>
            public int? CfopEntrada { get; set; }
            public int? CfopSaida { get; set; }
            public string GTINDoProduto { get; set; }
            public string CodigoNcmDoProduto { get; set; }
            public string CodigoExcecaoIpiDoProduto { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            public decimal Valor { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorDesconto { get; set; }
            public string CstIcmsOrigem { get; set; }
            public decimal ValorBcIcms { get; set; }
            public decimal AliquotaIcms { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal ValorBcIcmsSt { get; set; }
            public decimal AliquotaIcmsSt { get; set; }
            public decimal ValorIcmsSt { get; set; }
            public decimal ValorIpi { get; set; }
            public string CstPis { get; set; }
            public decimal ValorBcPis { get; set; }
            public decimal AliquotaPis { get; set; }
            public decimal ValorPis { get; set; }
            public decimal ValorBcPisSt { get; set; }
            public decimal AliquotaPisSt { get; set; }
            public decimal ValorPisSt { get; set; }
            public string CstCofins { get; set; }
            public decimal ValorBcCofins { get; set; }
            public decimal AliquotaCofins { get; set; }
            public decimal ValorCofins { get; set; }
            public decimal ValorBcCofinsSt { get; set; }
            public decimal AliquotaCofinsSt { get; set; }
            public decimal ValorCofinsSt { get; set; }
            public decimal ValorAcrescimosEDescontos { get; set; }
            public decimal ValorLiquido { get; set; }
            /// <summary>
            /// Each line holds its own classification object, which is null until set.
            /// </summary>
            public ClassificacaoContabilDTO ClassificacaoContabil { get; set; }
        }
    }
}

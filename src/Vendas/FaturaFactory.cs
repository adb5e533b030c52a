/*
 * Builds service invoice DTOs (FaturaDTO) from one of three sources: a set of debit notes, a
 * single service invoice note, or a single service receipt. Each overload fills the header from
 * its source and creates empty bindable lists for items, discounts and installments. It then adds
 * one item per source document and exactly one installment. The factory keeps no state, and every
 * call returns a new invoice that the caller owns.
 */
using DataTransfer.DTO;
using Domain.Servicos;
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.entity;

namespace Domain.Vendas
{
    public class FaturaFactory
    {
        /// <summary>
        /// Combines several debit notes into one invoice. Company and client come from the first
        /// note, so the sequence must not be empty (First throws otherwise), and it is enumerated
        /// more than once.
        /// </summary>
        public FaturaDTO Cria(IEnumerable<NotaDeDebitoBO> notasDeDebito)
        {
            var fatura = new FaturaDTO
            {
                TipoDeFatura = "Servicos",
                DataDeEmissao = DateTime.Today,
                IdEmpresa = notasDeDebito.First().IdEmpresa,
                IdCliente = notasDeDebito.First().IdCliente,
                NomeDaEmpresa = notasDeDebito.First().Empresa.RazaoSocial,
                NomeDoCliente = notasDeDebito.First().Cliente.Nome,
                Itens = new System.ComponentModel.BindingList<FaturaDTO.Item>(),
                Descontos = new System.ComponentModel.BindingList<FaturaDTO.Desconto>(),
                Duplicatas = new System.ComponentModel.BindingList<FaturaDTO.Duplicata>()
            };
            // Items are gathered in a local list and handed over in one AdicionaItens call rather
            // than added to fatura.Itens one by one.
            var itens = new List<FaturaDTO.Item>();
            foreach (var notaDeDebitoBO in notasDeDebito)
            {
                var nomeResumido = string.Format("Nota de Débito {0}", notaDeDebitoBO.Id);
                var item = new FaturaDTO.Item
                {
                    Especificacao = "NOTA DE DÉBITO " + nomeResumido + " - " + notasDeDebito.First().Cliente.Nome,
                    IdOrigem = notaDeDebitoBO.Id,
                    PrecoUnitario = notaDeDebitoBO.ValorTotal,
                    Quantidade = 1,
                    TipoDeOrigem = "NOTA DE DÉBITO",
                    ValorBruto = notaDeDebitoBO.ValorTotal,
                    ValorLiquido = notaDeDebitoBO.ValorTotal
                };
                itens.Add(item);
            }
            fatura.AdicionaItens(itens);
            // Totals are summed from fatura.Itens after AdicionaItens, so they count whatever that
            // call placed in the list. Gross and net come out equal because each item carries its
            // note's ValorTotal for both.
            fatura.ValorTotalBruto = fatura.Itens.Sum(item => item.ValorBruto);
            fatura.ValorTotalLiquido = fatura.Itens.Sum(item => item.ValorLiquido);
            // A single installment '1/1', due today, carries the whole net total.
            var duplicata = new FaturaDTO.Duplicata
            {
                DataVencimento = DateTime.Today,
                NumeroParcela = "1/1",
                Valor = fatura.ValorTotalLiquido,
            };
            fatura.Duplicatas.Add(duplicata);
            return fatura;
        }

        /// <summary>
        /// Turns one service invoice note into a one-item invoice. The business unit comes from the
        /// first revenue line, so Receitas must not be empty. The gross total is filled from the
        /// note's net total.
        /// </summary>
        public FaturaDTO Cria(NotaFiscalDeServicos nota)
        {
            var fatura = new FaturaDTO
            {
                DataDeEmissao = nota.DataDeEmissao,
                IdCliente = nota.IdCliente,
                IdEmpresa = nota.IdEmpresa,
                IdAnoAgricola = nota.IdAnoAgricola,
                IdUnidadeDeNegocio = nota.Receitas.First().IdUnidadeDeNegocio,
                TipoDeFatura = "Servicos",
                ValorTotalBruto = nota.ValorTotalLiquido,
                ValorTotalLiquido = nota.ValorTotalLiquido,
                Itens = new System.ComponentModel.BindingList<FaturaDTO.Item>(),
                Descontos = new System.ComponentModel.BindingList<FaturaDTO.Desconto>(),
                Duplicatas = new System.ComponentModel.BindingList<FaturaDTO.Duplicata>()
            };
            var item = new FaturaDTO.Item();
            // '#,000' pads to at least three digits and groups thousands by the current culture: 7
            // gives '007', and 12345 gives '12,345' under the invariant culture or '12.345' under
            // pt-BR.
            var numeroFormatado = nota.NumeroDaNota.ToString("#,000");
            item.Especificacao = string.Format("NOTA FISCAL DE SERVIÇOS {0} - {1}", numeroFormatado, nota.NomeDoCliente);
            item.IdOrigem = nota.Id;
            item.PrecoUnitario = nota.ValorTotalLiquido;
            item.Quantidade = 1;
            item.TipoDeOrigem = "NOTA FISCAL DE SERVIÇOS";
            item.ValorBruto = nota.ValorTotalLiquido;
            item.ValorLiquido = nota.ValorTotalLiquido;
            fatura.Itens.Add(item);
            var duplicata = new FaturaDTO.Duplicata();
            // The note must carry a due date, since its Value is read without a check.
            duplicata.DataVencimento = nota.DataDeVencimento.Value;
            // '###,##0' drops the padding, so note number 7 gives 'NF 7'. The installment number
            // is left empty here rather than '1/1'.
            duplicata.NumeroDocumento = "NF " + nota.NumeroDaNota.ToString("###,##0");
            duplicata.NumeroParcela = "";
            duplicata.Valor = nota.ValorTotalLiquido;
            fatura.Duplicatas.Add(duplicata);
            return fatura;
        }

        /// <summary>
        /// Builds a one-item invoice from a service receipt. The crop year is not taken from the
        /// receipt, so the caller supplies it.
        /// </summary>
        public FaturaDTO Cria(ReciboDeServicos recibo, int idAnoAgricola)
        {
            var fatura = new FaturaDTO
            {
                TipoDeFatura = "Servicos",
                DataDeEmissao = recibo.DataDeEmissao,
                IdEmpresa = recibo.IdEmpresa,
                IdCliente = recibo.IdCliente,
                IdAnoAgricola = idAnoAgricola,
                NomeDaEmpresa = recibo.NomeDaEmpresa,
                NomeDoCliente = recibo.NomeDoCliente,
                Itens = new System.ComponentModel.BindingList<FaturaDTO.Item>(),
                Descontos = new System.ComponentModel.BindingList<FaturaDTO.Desconto>(),
                Duplicatas = new System.ComponentModel.BindingList<FaturaDTO.Duplicata>(),
                Observing = true,
            };
            var item = new FaturaDTO.Item();
            // The receipt Id is formatted like the note number above, so Id 42 gives '042'.
            var numeroFormatado = recibo.Id.ToString("#,000");
            item.Especificacao = "RECIBO DE SERVIÇOS " + numeroFormatado + " - " + fatura.NomeDoCliente;
            item.IdOrigem = recibo.Id;
            item.PrecoUnitario = recibo.ValorTotalLiquido;
            item.Quantidade = 1;
            item.TipoDeOrigem = "RECIBO DE SERVIÇOS";
            item.ValorBruto = recibo.ValorTotalLiquido;
            item.ValorLiquido = recibo.ValorTotalLiquido;
            fatura.DataDeVencimentoSugerida = recibo.DataDeVencimento;
            fatura.Itens.Add(item);
            var duplicata = new FaturaDTO.Duplicata
            {
                DataVencimento = recibo.DataDeVencimento,
                NumeroParcela = "1/1",
                Valor = fatura.ValorTotalLiquido
            };
            fatura.Duplicatas.Add(duplicata);
            return fatura;
        }
    }
}

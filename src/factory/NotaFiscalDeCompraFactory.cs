/*
 * Builds NotaFiscalDeCompraDTO purchase notes and their items from three kinds of input: a
 * finished receiving weighing, an NF-e body already deserialized in layout 2.00, 3.10 or 4.00, and
 * a purchase-order record. The public object-typed Cria checks the exact runtime type of the NF-e
 * body and hands it to one of three private overloads. Each overload checks the environment, fills
 * the header, walks every det entry reading product values and the ICMS, IPI, PIS and COFINS
 * groups, totals each item, and then rebuilds the withholding list from retTrib. CriaItem and
 * CriaItemDeDespesaNaoReembolsavel each turn one purchase order into a single-unit item for an
 * existing note. Every path that builds an item creates a fresh ClassificacaoContabilFactory for
 * the item's accounting classification, and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants;
using Constants.VO;
using DataTransfer.DTO;
using DataTransfer.Factory;
using Domain.dto;
using Infra;
using Infra.Type;
using Infra.TypeExtension;

namespace Domain.factory
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls. Every method builds its
    /// result from its arguments alone, and each accounting classification comes from a
    /// ClassificacaoContabilFactory created on the spot.
    /// </summary>
    public class NotaFiscalDeCompraFactory
    {
        /// <summary>
        /// Turns a completed receiving weighing into a draft purchase note with one item for the
        /// weighed product. Each precondition below throws a plain Exception with a Portuguese
        /// message before anything is built, so the caller gets either a complete DTO or an
        /// exception. anoAgricola may be null; itemDeEstoque may not.
        /// </summary>
        public NotaFiscalDeCompraDTO Cria(PesagemDTO pesagem, ItemDeEstoqueDTO itemDeEstoque, AnoAgricolaDTO anoAgricola)
        {
            // The checks run in this order. A weighing without a product reports the missing
            // product id even when itemDeEstoque is also null. A missing unit is reported before
            // the conversion factor is looked at, which keeps the later reads of Unidade and
            // FatorDeConversaoParaKg.Value from failing.
            if (pesagem.IdItemDeEstoque == null) throw new Exception("Produto não informado!");
            if (itemDeEstoque == null) throw new Exception("Cadastro do produto não encontrado!");
            if (itemDeEstoque.Unidade == null) throw new Exception("Cadastro da unidade de medida não encontrado!");
            if (itemDeEstoque.Unidade.FatorDeConversaoParaKg == null) throw new Exception("Unidade de medida do produto não possui fator de conversão para kg!");
            // C# string == is an exact ordinal comparison, so only the literal Recepção, with this
            // casing and accent, passes. Any other movement type is rejected, including one that
            // differs only in case.
            if (pesagem.TipoDeMovimentacao != "Recepção") throw new Exception("Operação não permitida para este tipo de movimentação!");
            // A cancelled weighing is refused even when it is otherwise complete. This check runs
            // before the completeness check, so a weighing that is both cancelled and unfinished
            // reports the cancellation.
            if (pesagem.DataEHoraDoCancelamento != null) throw new Exception("Operação não permitida para pesagem cancelada!");
            // Both the entry and the exit timestamps must be present. The DTO below reads
            // DataEHoraDaSaida.Value, and this check keeps that read from throwing.
            if (pesagem.DataEHoraDaEntrada == null || pesagem.DataEHoraDaSaida == null) throw new Exception("PesagemDTO ainda não finalizada!");
            // A weighing already linked through IdVinculo is rejected, so this method never builds
            // a second note from the same weighing.
            if (pesagem.IdVinculo != null) throw new Exception("PesagemDTO já vinculada a outro documento!");

            // Entry and issue dates both come from the weighing's exit time cut to midnight, so a
            // weighing that left at 17:40 yields a note dated that day at 00:00. Without a crop
            // year, IdAnoAgricola becomes 0 and its name null. Empresa is a new EmpresaDTO with
            // fixed values and an empty address list, not one passed in. Every collection starts
            // empty, so the code below can add to it without null checks.
            var dto = new NotaFiscalDeCompraDTO
            {
                DataDeEntrada = pesagem.DataEHoraDaSaida.Value.Date,
                DataDeEmissao = pesagem.DataEHoraDaSaida.Value.Date,
                IdPesagem = pesagem.Id,
                IdAnoAgricola = anoAgricola == null ? 0 : anoAgricola.Id,
                NomeDoAnoAgricola = anoAgricola?.AnoFormatado,
                DescricaoDaPesagem = pesagem.Descricao,
                Empresa = new EmpresaDTO
                {
                    Ativa = true,
                    Natureza = "FISICA",
                    AtividadePrincipal = "NÃO INFORMADO",
                    MunicipioNFe = "Não se aplica",
                    SerieNFServicos = string.Empty,
                    Enderecos = new ExtendedBindingList<EmpresaDTO.Endereco>()
                },
                Itens = new ExtendedBindingList<NotaFiscalDeCompraDTO.Item>(),
                Retencoes = new NotaFiscalDeCompraDTO.RetencoesDeImpostos { Itens = new List<NotaFiscalDeCompraDTO.Retencao>() },
                NotasReferenciadas = new List<NotaFiscalDeCompraDTO.NotaReferenciada>(),
                LancamentoContabil = new LancamentoContabilDTO()
            };
            // Passes the list of withholding tax names to MergeRetencoes on the Retencoes object
            // that the initializer has just created empty. It has to run after the initializer
            // because that is where Retencoes is created.
            dto.MergeRetencoes(Constants.Constants.NomeDeImposto.NomesDeImpostosComRetencao);

            // The single item measures the net weight in the product's own unit: quantity is net
            // kilograms divided by the unit's kilograms-per-unit factor. For a net weight of 30000
            // kg and a 60 kg unit, Quantidade is 30000 / 60 = 500. PesoLiquido must hold a value,
            // since .Value is read without a check. The factor is also stored on the item. The
            // classification comes from the parameterless Cria, not from the amount-based
            // CriaClassificacao used by the other methods.
            var itemAdicionado = new NotaFiscalDeCompraDTO.Item
            {
                Destino = "Consumo",
                Especificacoes = itemDeEstoque.Nome,
                NomeDoItemDeEstoque = itemDeEstoque.Nome,
                Quantidade = pesagem.PesoLiquido.Value / itemDeEstoque.Unidade.FatorDeConversaoParaKg.Value,
                AbreviaturaDaUnidade = itemDeEstoque.Unidade.Abreviatura,
                FatorDeConversaoParaKg = itemDeEstoque.Unidade.FatorDeConversaoParaKg,
                ClassificacaoContabil = new ClassificacaoContabilFactory().Cria()
            };
            dto.Itens.AddItem(itemAdicionado);

            return dto;
        }

        /// <summary>
        /// Entry point for an NF-e body already deserialized into one of the infNFe classes. nfe is
        /// typed object and is matched against the three supported layouts. fornecedor and
        /// anosAgricolas must be non-null because they are read directly. empresa must also be
        /// non-null whenever the note has items, because each item's classification reads
        /// empresa.Id. inscricaoEstadual may be null.
        /// </summary>
        public NotaFiscalDeCompraDTO Cria(object nfe, EmpresaDTO empresa, ClienteFornecedorDTO fornecedor, IEnumerable<AnoAgricolaDTO> anosAgricolas, InscricaoEstadualDTO inscricaoEstadual)
        {
            // nfe must not be null: calling GetType on a null reference throws
            // NullReferenceException before any layout is tried.
            var tipo = nfe.GetType();

            // Matching uses type equality rather than is, so only the exact infNFe class of each
            // layout namespace is accepted; a subclass of one would fall through to the exception.
            // Because the type is already known, the as cast that follows cannot yield null.
            if (tipo == typeof(nfe200.TNFeInfNFe))
                return Cria(nfe as nfe200.TNFeInfNFe, empresa, fornecedor, anosAgricolas, inscricaoEstadual);

            if (tipo == typeof(nfe310.TNFeInfNFe))
                return Cria(nfe as nfe310.TNFeInfNFe, empresa, fornecedor, anosAgricolas, inscricaoEstadual);

            if (tipo == typeof(nfe400.TNFeInfNFe))
                return Cria(nfe as nfe400.TNFeInfNFe, empresa, fornecedor, anosAgricolas, inscricaoEstadual);

            // Any other object ends here. The message embeds the full type name of what was
            // passed, so a string argument reports System.String.
            throw new Exception($"XML versão {tipo} não suportada!");
        }

        /// <summary>
        /// Reader for layout 2.00. Only production-environment notes are accepted. The header is
        /// built first, then the items, then the withholdings. Inside the loop, each item's totals
        /// and classification depend on the tax values read just before them, so those steps cannot
        /// be reordered.
        /// </summary>
        private NotaFiscalDeCompraDTO Cria(nfe200.TNFeInfNFe nfe, EmpresaDTO empresa, ClienteFornecedorDTO fornecedor, IEnumerable<AnoAgricolaDTO> anosAgricolas, InscricaoEstadualDTO inscricaoEstadual)
        {
            // tpAmb Item1 is the production environment in the NF-e standard. Any other value,
            // which means the test environment, throws before any data is read.
            if (nfe.ide.tpAmb != nfe200.TAmb.Item1) throw new Exception("Nota fiscal emitida em ambiente de homologação!");

            // tpNF Item0 marks an entry note in the NF-e standard, so compra is true for entries
            // and false for exits. It drives TipoDeOperacao, which CFOP field each item fills, and
            // which party's state becomes origin and destination. For an entry note,
            // SiglaDoEstadoDeDestino takes the emitter's UF and SiglaDoEstadoDeOrigem takes the
            // recipient's; an exit note swaps them.
            var compra = nfe.ide.tpNF == nfe200.TNFeInfNFeIdeTpNF.Item0;
            // Layout 2.00 carries a date-only dEmi, so it is converted as it is; the 3.10 and 4.00
            // readers instead take .Date from a date-time dhEmi. The same value becomes both the
            // entry date and the issue date.
            var dataDeEntrada = Convert.ToDateTime(nfe.ide.dEmi);
            // The count is 0 when there is no cobr block or no dup list. DataDeVencimento uses the
            // first duplicate's due date only when there is exactly one duplicate and it has a
            // dVenc. With zero or several duplicates, or a missing dVenc, the due date falls back
            // to the issue date, so three duplicates give the issue date. Because ||
            // short-circuits, dup[0] is touched only when the count is exactly 1.
            var quantidadeDeParcelas = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length;
            // Picks the first crop year whose DataInicial to DataFinal range contains the issue
            // date, with both ends inclusive. If ranges overlap, the enumeration order decides.
            // With no match, IdAnoAgricola is 0 and NomeDoAnoAgricola is null.
            var anoAgricolaAtual = anosAgricolas.FirstOrDefault(a => a.DataInicial <= dataDeEntrada && a.DataFinal >= dataDeEntrada);

            // CodigoDocumentoFiscalIcms is always 55 here, because this layout has no model
            // switch. ChaveDeAcesso drops the first three characters of the infNFe Id and takes
            // exactly 44; in the standard, the Id is the NFe prefix followed by the 44-digit key,
            // and a shorter Id throws ArgumentOutOfRangeException. ModalidadeFrete keeps only the
            // last character of the modFrete enum name, so a member named Item9 becomes 9.
            // NumeroNotaFiscal must fit an Int32.
            var dto = new NotaFiscalDeCompraDTO
            {
                Empresa = empresa,
                TipoDeOperacao = compra ? "ENTRADA" : "SAÍDA",
                CodigoDocumentoFiscalIcms = "55",
                DataDeEntrada = dataDeEntrada,
                DataDeEmissao = dataDeEntrada,
                DataDeVencimento = quantidadeDeParcelas == 0 || quantidadeDeParcelas > 1 || nfe.cobr.dup[0].dVenc == null ? dataDeEntrada : Convert.ToDateTime(nfe.cobr.dup[0].dVenc),
                NumeroNotaFiscal = Convert.ToInt32(nfe.ide.nNF),
                SerieNotaFiscal = nfe.ide.serie,
                SiglaDoEstadoDeDestino = compra ? nfe.emit.enderEmit.UF.ToString() : nfe.dest.enderDest.UF.ToString(),
                IdFornecedor = fornecedor.Id,
                NomeDoFornecedor = fornecedor.Nome,
                NomeFantasiaDoFornecedor = fornecedor.NomeFantasia,
                CnpjCpfDoFornecedor = fornecedor.CpfCnpj,
                InscricaoEstadualDoFornecedor = fornecedor.InscricaoEstadual,
                SiglaDoEstadoDeOrigem = compra ? nfe.dest.enderDest.UF.ToString() : nfe.emit.enderEmit.UF.ToString(),
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                NaturezaDaOperacao = nfe.ide.natOp,
                InformacoesComplementares = nfe.infAdic?.infCpl,
                IdAnoAgricola = anoAgricolaAtual == null ? 0 : anoAgricolaAtual.Id,
                NomeDoAnoAgricola = anoAgricolaAtual?.AnoFormatado,
                IdInscricaoEstadual = inscricaoEstadual?.Id,
                NumeroDaInscricaoEstadual = inscricaoEstadual?.Numero,
                ModalidadeFrete = nfe.transp.modFrete.ToString().Right(1).ToInt(),
                NotasReferenciadas = new List<NotaFiscalDeCompraDTO.NotaReferenciada>()
            };

            // The items get a fresh list, separate from the initializer. Each det entry appends
            // one item, so the note's items keep the XML order.
            dto.Itens = new ExtendedBindingList<NotaFiscalDeCompraDTO.Item>();

            // One NotaFiscalDeCompraDTO.Item is built per det element, each starting with Destino
            // Consumo. Tax fields whose groups are absent from the XML are not assigned below.
            foreach (var item in nfe.det)
            {
                // The numeric text fields are XML decimals with a dot. Replacing the dot with a
                // comma before Convert.ToDecimal relies on the current culture using a comma as
                // decimal separator, so 12.5000 becomes 12,5000 and parses to 12.5. Optional
                // freight, insurance, other-expense and discount values default to 0 when absent.
                // The unit price is rounded to 4 places, so 3.123456 becomes 3.1235. Only one of
                // CfopEntrada and CfopSaida is filled, from the CFOP enum name minus its first
                // four characters; a member named Item5102 gives 5102.
                var nfeItem = new NotaFiscalDeCompraDTO.Item
                {
                    AbreviaturaDaUnidade = item.prod == null || item.prod.uCom == null ? string.Empty : item.prod.uCom.Trim().ToUpper(),
                    Especificacoes = item.prod.xProd,
                    Quantidade = Convert.ToDecimal(item.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(item.prod.vUnCom.Replace(".", ",")), 4),
                    Valor = Convert.ToDecimal(item.prod.vProd.Replace(".", ",")),
                    ValorFrete = item.prod.vFrete == null ? 0 : Convert.ToDecimal(item.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = item.prod.vSeg == null ? 0 : Convert.ToDecimal(item.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = item.prod.vOutro == null ? 0 : Convert.ToDecimal(item.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = item.prod.vDesc == null ? 0 : Convert.ToDecimal(item.prod.vDesc.Replace(".", ",")),
                    Destino = "Consumo",
                    CfopEntrada = dto.TipoDeOperacao == "ENTRADA" ? Convert.ToInt32(item.prod.CFOP.ToString().Substring(4, 4)) : (int?)null,
                    CfopSaida = dto.TipoDeOperacao == "SAÍDA" ? Convert.ToInt32(item.prod.CFOP.ToString().Substring(4, 4)) : (int?)null,
                    GTINDoProduto = item.prod.cEAN,
                    CodigoNcmDoProduto = item.prod.NCM,
                    CodigoExcecaoIpiDoProduto = item.prod.EXTIPI,
                };

                // The item is added to the list first; the tax reads and totals below are then set
                // on nfeItem.
                dto.Itens.Add(nfeItem);

                // imposto.Items is the choice array holding the ICMS and IPI groups tested below.
                // PIS and COFINS are separate properties and are read after this loop.
                var impostos = item.imposto.Items;

                // possibleIcms visits every entry in the array. Each entry is tested by exact
                // type, and entries of any other type pass through without effect.
                foreach (object possibleIcms in impostos)
                {
                    // An ICMS group wraps one CST-specific element in Item. The checks below are
                    // separate ifs rather than else-ifs, but Item has a single runtime type, so at
                    // most one of them matches. A CST class not listed here leaves the item's ICMS
                    // fields untouched.
                    if (possibleIcms.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMS))
                    {
                        var icms = possibleIcms as nfe200.TNFeInfNFeDetImpostoICMS;

                        // CST 00, fully taxed: the base, rate and own ICMS value are copied, and
                        // CstIcmsOrigem takes its code from CstIcmsVO.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            var icms00 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS00;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.TributadaIntegralmente00.Codigo;
                            nfeItem.AliquotaIcms = icms00.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms00.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms00.vICMS.ConvertToDecimal();
                        }

                        // CST 10: the substitution rate, base and value go to the St fields, and
                        // the own ICMS value goes to ValorIcms. The ValorIcmsSt set here is later
                        // added into the item's surcharge total.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            var icms10 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS10;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.SubstituicaoTributaria10.Codigo;
                            nfeItem.AliquotaIcmsSt = icms10.pICMSST.ConvertToDecimal();
                            nfeItem.ValorBcIcmsSt = icms10.vBCST.ConvertToDecimal();
                            nfeItem.ValorIcms = icms10.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms10.vICMSST.ConvertToDecimal();
                        }

                        // CST 20, reduced base: the same fields as CST 00. The base read is the
                        // vBC already stated in the XML, so no reduction is computed here.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            var icms20 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS20;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzida20.Codigo;
                            nfeItem.AliquotaIcms = icms20.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms20.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms20.vICMS.ConvertToDecimal();
                        }

                        // CST 30: only the substitution part is read. ValorIcms is not touched,
                        // because the CST 30 group has no own-ICMS value in the layout.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            var icms30 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS30;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.IsentaOuNaoTributadaST30.Codigo;
                            nfeItem.AliquotaIcmsSt = icms30.pICMSST.ConvertToDecimal();
                            nfeItem.ValorBcIcmsSt = icms30.vBCST.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms30.vICMSST.ConvertToDecimal();
                        }

                        // The ICMS40 class covers more than one CST, so the code comes from the
                        // last two characters of the CST enum name rather than a fixed CstIcmsVO
                        // entry; a member named Item41 yields 41. No amounts are read.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            var icms40 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS40;
                            nfeItem.CstIcmsOrigem = icms40.CST.ToString().Right(2);
                        }

                        // CST 51 and CST 60 set only the code; none of the amounts in these groups
                        // are carried onto the item.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Diferimento51.Codigo;
                        }

                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.CobradoAnteriormenteST60.Codigo;
                        }

                        // In this layout, CST 70 is read through its own ICMS fields (pICMS, vBC
                        // and vICMS) into the non-St fields, so it adds nothing to ValorIcmsSt.
                        // The 3.10 and 4.00 readers read the substitution fields of CST 70
                        // instead.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            var icms70 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS70;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzidaST70.Codigo;
                            nfeItem.AliquotaIcms = icms70.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms70.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms70.vICMS.ConvertToDecimal();
                        }

                        // CST 90 copies the base, rate and own ICMS value in the same way as CST
                        // 00, with the code Outras90.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            var icms90 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMS90;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Outras90.Codigo;
                            nfeItem.AliquotaIcms = icms90.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms90.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms90.vICMS.ConvertToDecimal();
                        }

                        // The shared-operation group sets no CST code. In this layout it
                        // contributes both its own ICMS value and its substitution value, and the
                        // substitution value feeds the surcharge total below.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            var icmsPart = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMSPart;
                            nfeItem.ValorIcms = icmsPart.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icmsPart.vICMSST.ConvertToDecimal();
                        }

                        // The ICMSST, SN101, SN102 and SN500 cases only force ValorIcms to 0. The
                        // code and every other ICMS field keep their previous values.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        // Simples Nacional 201 and 202 contribute only their substitution value;
                        // no CST and no own ICMS value are recorded.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            var icmsSn201 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMSSN201;
                            nfeItem.ValorIcmsSt = icmsSn201.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            var icmsSn202 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMSSN202;
                            nfeItem.ValorIcmsSt = icmsSn202.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        // SN900 is the only Simples Nacional case that reads both an own ICMS
                        // value and a substitution value.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            var icmsSn900 = icms.Item as nfe200.TNFeInfNFeDetImpostoICMSICMSSN900;
                            nfeItem.ValorIcms = icmsSn900.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icmsSn900.vICMSST.ConvertToDecimal();
                        }

                    }

                    // IPI group: only the taxed variant IPITrib contributes vIPI, and the
                    // non-taxed variant IPINT sets 0. ValorIpi feeds the surcharge total, so a
                    // note without an IPI group leaves it at the item's initial value.
                    if (possibleIcms.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPI))
                    {
                        var ipi = possibleIcms as nfe200.TNFeInfNFeDetImpostoIPI;

                        if (ipi.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPIIPITrib))
                        {
                            var ipiTrib = ipi.Item as nfe200.TNFeInfNFeDetImpostoIPIIPITrib;
                            nfeItem.ValorIpi = ipiTrib.vIPI.ConvertToDecimal();
                        }

                        if (ipi.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPIIPINT))
                        {
                            nfeItem.ValorIpi = 0;
                        }
                    }
                }

                // PIS is read only when the group exists. Each concrete class stores the CST from
                // the last two characters of its enum name, so a member named Item01 gives 01.
                if (item.imposto.PIS != null)
                {
                    var pisItem = item.imposto.PIS;

                    // Ad valorem PIS: the base amount, the percentage rate and the value.
                    if (pisItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISAliq))
                    {
                        var pis = pisItem.Item as nfe200.TNFeInfNFeDetImpostoPISPISAliq;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.vBC.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.pPIS.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    // Per-quantity PIS: the quantity base goes into ValorBcPis and the amount per
                    // unit into AliquotaPis. In this case those two fields hold a quantity and a
                    // money-per-unit rate, not an amount and a percentage.
                    if (pisItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISQtde))
                    {
                        var pis = pisItem.Item as nfe200.TNFeInfNFeDetImpostoPISPISQtde;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    // Non-taxed PIS records only the CST.
                    if (pisItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISNT))
                    {
                        var pis = pisItem.Item as nfe200.TNFeInfNFeDetImpostoPISPISNT;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                    }

                    if (pisItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISOutr))
                    {
                        var pis = pisItem.Item as nfe200.TNFeInfNFeDetImpostoPISPISOutr;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);

                        // ItemsElementName and Items are parallel arrays: the name at index i
                        // tells which element the value at index i came from. pPIS and vAliqProd
                        // both land in AliquotaPis, and vBC and qBCProd both land in ValorBcPis.
                        // For names [vBC, pPIS] with values [100.00, 1.65], the item gets base
                        // 100.00 and rate 1.65. Any other element name is ignored.
                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe200.ItemsChoiceType1.pPIS:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType1.qBCProd:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType1.vAliqProd:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType1.vBC:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        // vPIS sits outside the choice arrays and is read directly.
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    // PIS under substitution goes only to the St fields and sets no CST. Its rate
                    // and base are read through the same parallel-array switch as PISOutr.
                    if (pisItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISST))
                    {
                        var pis = pisItem.Item as nfe200.TNFeInfNFeDetImpostoPISST;

                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe200.ItemsChoiceType2.pPIS:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType2.qBCProd:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType2.vAliqProd:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType2.vBC:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorPisSt = pis.vPIS.ConvertToDecimal();
                    }
                }

                // COFINS mirrors the PIS handling field for field, writing to the Cofins fields.
                if (item.imposto.COFINS != null)
                {
                    var cofinsItem = item.imposto.COFINS;

                    if (cofinsItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSAliq))
                    {
                        var cofins = cofinsItem.Item as nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSAliq;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.vBC.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.pCOFINS.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    // Per-quantity COFINS: ValorBcCofins holds the quantity and AliquotaCofins
                    // holds the amount per unit.
                    if (cofinsItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSQtde))
                    {
                        var cofins = cofinsItem.Item as nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSQtde;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSNT))
                    {
                        var cofins = cofinsItem.Item as nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSNT;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSOutr))
                    {
                        var cofins = cofinsItem.Item as nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSOutr;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);

                        // The same parallel-array reading as for PIS: pCOFINS and vAliqProd share
                        // AliquotaCofins, and vBC and qBCProd share ValorBcCofins.
                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe200.ItemsChoiceType3.pCOFINS:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType3.qBCProd:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType3.vAliqProd:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType3.vBC:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    // COFINS under substitution fills only the St fields and sets no CST.
                    if (cofinsItem.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSST))
                    {
                        var cofins = cofinsItem.Item as nfe200.TNFeInfNFeDetImpostoCOFINSST;

                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe200.ItemsChoiceType4.pCOFINS:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType4.qBCProd:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType4.vAliqProd:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe200.ItemsChoiceType4.vBC:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofinsSt = cofins.vCOFINS.ConvertToDecimal();
                    }
                }

                // The surcharge total adds IPI, ICMS substitution, freight, insurance and other
                // expenses, then subtracts the discount; own ICMS, PIS and COFINS are not part of
                // it. For example, IPI 50, ICMS-ST 30, freight 20, insurance 0, other 5 and
                // discount 10 give 50 + 30 + 20 + 0 + 5 - 10 = 95.
                nfeItem.ValorAcrescimosEDescontos = nfeItem.ValorIpi + nfeItem.ValorIcmsSt + nfeItem.ValorFrete + nfeItem.ValorSeguro + nfeItem.ValorOutrasDespesas - nfeItem.ValorDesconto;
                // The net value is the product value plus that total: with Valor 1000 and the 95
                // above, ValorLiquido is 1095. It must be computed only after every tax group has
                // been read.
                nfeItem.ValorLiquido = nfeItem.Valor + nfeItem.ValorAcrescimosEDescontos;

                // The classification is requested with the company id and the final net value, so
                // it must come after ValorLiquido. A new ClassificacaoContabilFactory is created
                // for every item.
                nfeItem.ClassificacaoContabil = new ClassificacaoContabilFactory().CriaClassificacao(empresa.Id, nfeItem.ValorLiquido);
            }

            // Retencoes is replaced with a new empty list here, after the items are built, and is
            // then handed the withholding tax names, in that order.
            dto.Retencoes = new NotaFiscalDeCompraDTO.RetencoesDeImpostos { Itens = new List<NotaFiscalDeCompraDTO.Retencao>() };
            dto.MergeRetencoes(Constants.Constants.NomeDeImposto.NomesDeImpostosComRetencao);

            // retTrib is optional. Without it, the withholding entries are left as MergeRetencoes
            // produced them.
            if (nfe.total.retTrib != null)
            {
                // Each note-level withholding total is written to the entry looked up by name.
                // vIRRF goes to the entry named IRPJ, vRetPIS to PIS, vRetCOFINS to COFINS,
                // vRetCSLL to CSLL and vRetPrev to INSS. .Valor is set on whatever ExtraiRetencao
                // returns, so these names must be ones present after the merge.
                dto.ExtraiRetencao("IRPJ").Valor = nfe.total.retTrib.vIRRF.ConvertToDecimal();
                dto.ExtraiRetencao("PIS").Valor = nfe.total.retTrib.vRetPIS.ConvertToDecimal();
                dto.ExtraiRetencao("COFINS").Valor = nfe.total.retTrib.vRetCOFINS.ConvertToDecimal();
                dto.ExtraiRetencao("CSLL").Valor = nfe.total.retTrib.vRetCSLL.ConvertToDecimal();
                dto.ExtraiRetencao("INSS").Valor = nfe.total.retTrib.vRetPrev.ConvertToDecimal();
            }

            return dto;
        }

        /// <summary>
        /// Reader for layout 3.10. It follows the 2.00 reader step for step. The differences are
        /// the date-time dhEmi, the model-based document code, the TIpi group type, and the way CST
        /// 70 is read, as noted below.
        /// </summary>
        private NotaFiscalDeCompraDTO Cria(nfe310.TNFeInfNFe nfe, EmpresaDTO empresa, ClienteFornecedorDTO fornecedor, IEnumerable<AnoAgricolaDTO> anosAgricolas, InscricaoEstadualDTO inscricaoEstadual)
        {
            // The same production-only rule, checked against this layout's TAmb enum.
            if (nfe.ide.tpAmb != nfe310.TAmb.Item1) throw new Exception("Nota fiscal emitida em ambiente de homologação!");

            var compra = nfe.ide.tpNF == nfe310.TNFeInfNFeIdeTpNF.Item0;
            // dhEmi carries a time and a UTC offset. Convert.ToDateTime turns the offset into
            // local time, and .Date then cuts the result to midnight, so the crop-year test and
            // the stored dates compare whole days. An emission at 15:30 local time is stored as
            // that day at 00:00.
            var dataDeEntrada = Convert.ToDateTime(nfe.ide.dhEmi).Date;
            var quantidadeDeParcelas = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length;
            var anoAgricolaAtual = anosAgricolas.FirstOrDefault(a => a.DataInicial <= dataDeEntrada && a.DataFinal >= dataDeEntrada);

            // CodigoDocumentoFiscalIcms follows the ide model: 55 for model 55 and 65 for any
            // other value of this layout's enum. The other header fields are filled as in the 2.00
            // reader, including the UF swap between entry and exit notes and the 44-character key
            // taken after the Id prefix.
            var dto = new NotaFiscalDeCompraDTO
            {
                Empresa = empresa,
                TipoDeOperacao = compra ? "ENTRADA" : "SAÍDA",
                CodigoDocumentoFiscalIcms = nfe.ide.mod == nfe310.TNFeInfNFeIdeMod.Item55 ? "55" : "65",
                DataDeEntrada = dataDeEntrada,
                DataDeEmissao = dataDeEntrada,
                DataDeVencimento = quantidadeDeParcelas == 0 || quantidadeDeParcelas > 1 || nfe.cobr.dup[0].dVenc == null ? dataDeEntrada : Convert.ToDateTime(nfe.cobr.dup[0].dVenc),
                NumeroNotaFiscal = Convert.ToInt32(nfe.ide.nNF),
                SerieNotaFiscal = nfe.ide.serie,
                SiglaDoEstadoDeDestino = compra ? nfe.emit.enderEmit.UF.ToString() : nfe.dest.enderDest.UF.ToString(),
                IdFornecedor = fornecedor.Id,
                NomeDoFornecedor = fornecedor.Nome,
                NomeFantasiaDoFornecedor = fornecedor.NomeFantasia,
                CnpjCpfDoFornecedor = fornecedor.CpfCnpj,
                InscricaoEstadualDoFornecedor = fornecedor.InscricaoEstadual,
                SiglaDoEstadoDeOrigem = compra ? nfe.dest.enderDest.UF.ToString() : nfe.emit.enderEmit.UF.ToString(),
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                NaturezaDaOperacao = nfe.ide.natOp,
                InformacoesComplementares = nfe.infAdic?.infCpl,
                IdAnoAgricola = anoAgricolaAtual == null ? 0 : anoAgricolaAtual.Id,
                NomeDoAnoAgricola = anoAgricolaAtual?.AnoFormatado,
                IdInscricaoEstadual = inscricaoEstadual?.Id,
                NumeroDaInscricaoEstadual = inscricaoEstadual?.Numero,
                ModalidadeFrete = nfe.transp.modFrete.ToString().Right(1).ToInt(),
                NotasReferenciadas = new List<NotaFiscalDeCompraDTO.NotaReferenciada>()
            };

            dto.Itens = new ExtendedBindingList<NotaFiscalDeCompraDTO.Item>();

            // Items are read in the same order as in the 2.00 reader: product values first, then
            // ICMS and IPI from the choice array, then PIS, COFINS, totals and classification.
            foreach (var item in nfe.det)
            {
                // CFOP is again an enum here, so its name minus the four-character prefix is
                // parsed; a member named Item1102 gives 1102. The decimal fields keep the
                // dot-to-comma conversion and its reliance on a culture that uses a comma as
                // decimal separator.
                var nfeItem = new NotaFiscalDeCompraDTO.Item
                {
                    AbreviaturaDaUnidade = item.prod == null || item.prod.uCom == null ? string.Empty : item.prod.uCom.Trim().ToUpper(),
                    Especificacoes = item.prod.xProd,
                    Quantidade = Convert.ToDecimal(item.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(item.prod.vUnCom.Replace(".", ",")), 4),
                    Valor = Convert.ToDecimal(item.prod.vProd.Replace(".", ",")),
                    ValorFrete = item.prod.vFrete == null ? 0 : Convert.ToDecimal(item.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = item.prod.vSeg == null ? 0 : Convert.ToDecimal(item.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = item.prod.vOutro == null ? 0 : Convert.ToDecimal(item.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = item.prod.vDesc == null ? 0 : Convert.ToDecimal(item.prod.vDesc.Replace(".", ",")),
                    Destino = "Consumo",
                    CfopEntrada = dto.TipoDeOperacao == "ENTRADA" ? Convert.ToInt32(item.prod.CFOP.ToString().Substring(4, 4)) : (int?)null,
                    CfopSaida = dto.TipoDeOperacao == "SAÍDA" ? Convert.ToInt32(item.prod.CFOP.ToString().Substring(4, 4)) : (int?)null,
                    GTINDoProduto = item.prod.cEAN,
                    CodigoNcmDoProduto = item.prod.NCM,
                    CodigoExcecaoIpiDoProduto = item.prod.EXTIPI,
                };

                dto.Itens.Add(nfeItem);

                var impostos = item.imposto.Items;

                // The same exact-type walk over imposto.Items; groups other than ICMS and TIpi are
                // skipped.
                foreach (object possibleIcms in impostos)
                {
                    if (possibleIcms.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMS))
                    {
                        var icms = possibleIcms as nfe310.TNFeInfNFeDetImpostoICMS;

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            var icms00 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS00;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.TributadaIntegralmente00.Codigo;
                            nfeItem.AliquotaIcms = icms00.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms00.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms00.vICMS.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            var icms10 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS10;
                            // CST 10 carries the own ICMS value beside the substitution group, and
                            // both are read, as in the 2.00 overload.
                            nfeItem.CstIcmsOrigem = CstIcmsVO.SubstituicaoTributaria10.Codigo;
                            nfeItem.AliquotaIcmsSt = icms10.pICMSST.ConvertToDecimal();
                            nfeItem.ValorBcIcmsSt = icms10.vBCST.ConvertToDecimal();
                            nfeItem.ValorIcms = icms10.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms10.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            var icms20 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS20;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzida20.Codigo;
                            nfeItem.AliquotaIcms = icms20.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms20.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms20.vICMS.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            var icms30 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS30;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.IsentaOuNaoTributadaST30.Codigo;
                            nfeItem.AliquotaIcmsSt = icms30.pICMSST.ConvertToDecimal();
                            nfeItem.ValorBcIcmsSt = icms30.vBCST.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms30.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            var icms40 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS40;
                            nfeItem.CstIcmsOrigem = icms40.CST.ToString().Right(2);
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Diferimento51.Codigo;
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.CobradoAnteriormenteST60.Codigo;
                        }

                        // In this layout, CST 70 fills the substitution rate, base and value, so
                        // it adds to ValorIcmsSt. Its own ICMS fields are not read, and ValorIcms
                        // keeps its previous value.
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            var icms70 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS70;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzidaST70.Codigo;
                            nfeItem.AliquotaIcmsSt = icms70.pICMSST.ConvertToDecimal();
                            nfeItem.ValorBcIcmsSt = icms70.vBCST.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms70.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            var icms90 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMS90;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Outras90.Codigo;
                            nfeItem.AliquotaIcms = icms90.pICMS.ConvertToDecimal();
                            nfeItem.ValorBcIcms = icms90.vBC.ConvertToDecimal();
                            nfeItem.ValorIcms = icms90.vICMS.ConvertToDecimal();
                        }

                        // The shared-operation group gives its own ICMS value and its substitution
                        // value, as in 2.00, and sets no CST.
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            var icmsPart = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMSPart;
                            nfeItem.ValorIcms = icmsPart.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icmsPart.vICMSST.ConvertToDecimal();
                        }

                        // Like SN101, SN102 and SN500 below, this case only zeroes ValorIcms.
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            var icmsSn201 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMSSN201;
                            nfeItem.ValorIcmsSt = icmsSn201.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            var icmsSn202 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMSSN202;
                            nfeItem.ValorIcmsSt = icmsSn202.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            var icmsSn900 = icms.Item as nfe310.TNFeInfNFeDetImpostoICMSICMSSN900;
                            nfeItem.ValorIcms = icmsSn900.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icmsSn900.vICMSST.ConvertToDecimal();
                        }
                    }

                    // IPI arrives as the shared TIpi type in this layout rather than a class
                    // nested under the item, and its IPITrib and IPINT variants are read as
                    // before.
                    if (possibleIcms.GetType() == typeof(nfe310.TIpi))
                    {
                        var ipi = possibleIcms as nfe310.TIpi;

                        if (ipi.Item.GetType() == typeof(nfe310.TIpiIPITrib))
                        {
                            var ipiTrib = ipi.Item as nfe310.TIpiIPITrib;
                            nfeItem.ValorIpi = ipiTrib.vIPI.ConvertToDecimal();
                        }

                        if (ipi.Item.GetType() == typeof(nfe310.TIpiIPINT))
                        {
                            nfeItem.ValorIpi = 0;
                        }
                    }
                }

                // The PIS classes and the way the CST is extracted are the same as in 2.00.
                if (item.imposto.PIS != null)
                {
                    var pisItem = item.imposto.PIS;

                    if (pisItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISAliq))
                    {
                        var pis = pisItem.Item as nfe310.TNFeInfNFeDetImpostoPISPISAliq;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.vBC.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.pPIS.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    if (pisItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISQtde))
                    {
                        var pis = pisItem.Item as nfe310.TNFeInfNFeDetImpostoPISPISQtde;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    if (pisItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISNT))
                    {
                        var pis = pisItem.Item as nfe310.TNFeInfNFeDetImpostoPISPISNT;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                    }

                    // The percentage and per-quantity elements of PISOutr share the same item
                    // fields, matched by index through the parallel name and value arrays.
                    if (pisItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISOutr))
                    {
                        var pis = pisItem.Item as nfe310.TNFeInfNFeDetImpostoPISPISOutr;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);

                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe310.ItemsChoiceType1.pPIS:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType1.qBCProd:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType1.vAliqProd:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType1.vBC:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    // PISST writes only the St fields and sets no CST.
                    if (pisItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISST))
                    {
                        var pis = pisItem.Item as nfe310.TNFeInfNFeDetImpostoPISST;

                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe310.ItemsChoiceType2.pPIS:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType2.qBCProd:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType2.vAliqProd:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType2.vBC:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorPisSt = pis.vPIS.ConvertToDecimal();
                    }
                }

                // COFINS is handled exactly as PIS, into the Cofins fields.
                if (item.imposto.COFINS != null)
                {
                    var cofinsItem = item.imposto.COFINS;

                    if (cofinsItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSAliq))
                    {
                        var cofins = cofinsItem.Item as nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSAliq;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.vBC.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.pCOFINS.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSQtde))
                    {
                        var cofins = cofinsItem.Item as nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSQtde;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSNT))
                    {
                        var cofins = cofinsItem.Item as nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSNT;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSOutr))
                    {
                        var cofins = cofinsItem.Item as nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSOutr;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);

                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe310.ItemsChoiceType3.pCOFINS:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType3.qBCProd:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType3.vAliqProd:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType3.vBC:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    // COFINSST fills only the St fields.
                    if (cofinsItem.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSST))
                    {
                        var cofins = cofinsItem.Item as nfe310.TNFeInfNFeDetImpostoCOFINSST;

                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe310.ItemsChoiceType4.pCOFINS:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType4.qBCProd:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType4.vAliqProd:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe310.ItemsChoiceType4.vBC:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofinsSt = cofins.vCOFINS.ConvertToDecimal();
                    }
                }

                // The same surcharge formula as in the 2.00 reader. Because CST 70 is read
                // differently above, a CST 70 item feeds ValorIcmsSt here, which changes the
                // total.
                nfeItem.ValorAcrescimosEDescontos = nfeItem.ValorIpi + nfeItem.ValorIcmsSt + nfeItem.ValorFrete + nfeItem.ValorSeguro + nfeItem.ValorOutrasDespesas - nfeItem.ValorDesconto;
                nfeItem.ValorLiquido = nfeItem.Valor + nfeItem.ValorAcrescimosEDescontos;

                // The classification follows the net value, with one new factory per item.
                nfeItem.ClassificacaoContabil = new ClassificacaoContabilFactory().CriaClassificacao(empresa.Id, nfeItem.ValorLiquido);
            }

            // The withholdings are rebuilt from scratch after all items, then filled from retTrib
            // when it is present.
            dto.Retencoes = new NotaFiscalDeCompraDTO.RetencoesDeImpostos { Itens = new List<NotaFiscalDeCompraDTO.Retencao>() };
            dto.MergeRetencoes(Constants.Constants.NomeDeImposto.NomesDeImpostosComRetencao);

            if (nfe.total.retTrib != null)
            {
                // The same name mapping as before: vIRRF goes to IRPJ, vRetPrev to INSS, and the
                // others to entries with their own names.
                dto.ExtraiRetencao("IRPJ").Valor = nfe.total.retTrib.vIRRF.ConvertToDecimal();
                dto.ExtraiRetencao("PIS").Valor = nfe.total.retTrib.vRetPIS.ConvertToDecimal();
                dto.ExtraiRetencao("COFINS").Valor = nfe.total.retTrib.vRetCOFINS.ConvertToDecimal();
                dto.ExtraiRetencao("CSLL").Valor = nfe.total.retTrib.vRetCSLL.ConvertToDecimal();
                dto.ExtraiRetencao("INSS").Valor = nfe.total.retTrib.vRetPrev.ConvertToDecimal();
            }

            return dto;
        }

        /// <summary>
        /// Reader for layout 4.00. It matches the 3.10 reader with three differences: the
        /// environment and model enums have their own names, CFOP is a plain string, and the
        /// shared-operation group is read for its own ICMS base, rate and value.
        /// </summary>
        private NotaFiscalDeCompraDTO Cria(nfe400.TNFeInfNFe nfe, EmpresaDTO empresa, ClienteFornecedorDTO fornecedor, IEnumerable<AnoAgricolaDTO> anosAgricolas, InscricaoEstadualDTO inscricaoEstadual)
        {
            // The production check uses TNFeInfNFeIdeTpAmb, this layout's environment enum.
            if (nfe.ide.tpAmb != nfe400.TNFeInfNFeIdeTpAmb.Item1) throw new Exception("Nota fiscal emitida em ambiente de homologação!");

            var compra = nfe.ide.tpNF == nfe400.TNFeInfNFeIdeTpNF.Item0;
            // As in 3.10, dhEmi is converted to local time and then cut to its date.
            var dataDeEntrada = Convert.ToDateTime(nfe.ide.dhEmi).Date;
            var quantidadeDeParcelas = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length;
            var anoAgricolaAtual = anosAgricolas.FirstOrDefault(a => a.DataInicial <= dataDeEntrada && a.DataFinal >= dataDeEntrada);

            // The model comes from the shared TMod enum: 55 stays 55, and any other value becomes
            // 65.
            var dto = new NotaFiscalDeCompraDTO
            {
                Empresa = empresa,
                TipoDeOperacao = compra ? "ENTRADA" : "SAÍDA",
                CodigoDocumentoFiscalIcms = nfe.ide.mod == nfe400.TMod.Item55 ? "55" : "65",
                DataDeEntrada = dataDeEntrada,
                DataDeEmissao = dataDeEntrada,
                DataDeVencimento = quantidadeDeParcelas == 0 || quantidadeDeParcelas > 1 || nfe.cobr.dup[0].dVenc == null ? dataDeEntrada : Convert.ToDateTime(nfe.cobr.dup[0].dVenc),
                NumeroNotaFiscal = Convert.ToInt32(nfe.ide.nNF),
                SerieNotaFiscal = nfe.ide.serie,
                SiglaDoEstadoDeDestino = compra ? nfe.emit.enderEmit.UF.ToString() : nfe.dest.enderDest.UF.ToString(),
                IdFornecedor = fornecedor.Id,
                NomeDoFornecedor = fornecedor.Nome,
                NomeFantasiaDoFornecedor = fornecedor.NomeFantasia,
                CnpjCpfDoFornecedor = fornecedor.CpfCnpj,
                InscricaoEstadualDoFornecedor = fornecedor.InscricaoEstadual,
                SiglaDoEstadoDeOrigem = compra ? nfe.dest.enderDest.UF.ToString() : nfe.emit.enderEmit.UF.ToString(),
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                NaturezaDaOperacao = nfe.ide.natOp,
                InformacoesComplementares = nfe.infAdic?.infCpl,
                IdAnoAgricola = anoAgricolaAtual == null ? 0 : anoAgricolaAtual.Id,
                NomeDoAnoAgricola = anoAgricolaAtual?.AnoFormatado,
                IdInscricaoEstadual = inscricaoEstadual?.Id,
                NumeroDaInscricaoEstadual = inscricaoEstadual?.Numero,
                ModalidadeFrete = nfe.transp.modFrete.ToString().Right(1).ToInt(),
                NotasReferenciadas = new List<NotaFiscalDeCompraDTO.NotaReferenciada>()
            };

            dto.Itens = new ExtendedBindingList<NotaFiscalDeCompraDTO.Item>();

            // Items are built one per det element, in order.
            foreach (var item in nfe.det)
            {
                // CFOP is a string in this layout, so its first four characters are parsed
                // directly: 5102 becomes 5102, and text shorter than four characters throws
                // ArgumentOutOfRangeException. Exactly one of CfopEntrada and CfopSaida is filled,
                // depending on TipoDeOperacao.
                var nfeItem = new NotaFiscalDeCompraDTO.Item
                {
                    AbreviaturaDaUnidade = item.prod == null || item.prod.uCom == null ? string.Empty : item.prod.uCom.Trim().ToUpper(),
                    Especificacoes = item.prod.xProd,
                    Quantidade = Convert.ToDecimal(item.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(item.prod.vUnCom.Replace(".", ",")), 4),
                    Valor = Convert.ToDecimal(item.prod.vProd.Replace(".", ",")),
                    ValorFrete = item.prod.vFrete == null ? 0 : Convert.ToDecimal(item.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = item.prod.vSeg == null ? 0 : Convert.ToDecimal(item.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = item.prod.vOutro == null ? 0 : Convert.ToDecimal(item.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = item.prod.vDesc == null ? 0 : Convert.ToDecimal(item.prod.vDesc.Replace(".", ",")),
                    Destino = "Consumo",
                    CfopEntrada = dto.TipoDeOperacao == "ENTRADA" ? Convert.ToInt32(item.prod.CFOP.Substring(0, 4)) : (int?)null,
                    CfopSaida = dto.TipoDeOperacao == "SAÍDA" ? Convert.ToInt32(item.prod.CFOP.Substring(0, 4)) : (int?)null,
                    GTINDoProduto = item.prod.cEAN,
                    CodigoNcmDoProduto = item.prod.NCM,
                    CodigoExcecaoIpiDoProduto = item.prod.EXTIPI,
                };

                dto.Itens.Add(nfeItem);

                var impostos = item.imposto.Items;

                foreach (object possibleIcms in impostos)
                {
                    // The ICMS mapping matches 3.10 for every CST class except the
                    // shared-operation group.
                    if (possibleIcms.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMS))
                    {
                        var icms = possibleIcms as nfe400.TNFeInfNFeDetImpostoICMS;

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            var icms00 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS00;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.TributadaIntegralmente00.Codigo;
                            nfeItem.ValorBcIcms = icms00.vBC.ConvertToDecimal();
                            nfeItem.AliquotaIcms = icms00.pICMS.ConvertToDecimal();
                            nfeItem.ValorIcms = icms00.vICMS.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            var icms10 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS10;
                            // CST 10 carries the own ICMS value beside the substitution group, and
                            // both are read, as in the 2.00 overload.
                            nfeItem.CstIcmsOrigem = CstIcmsVO.SubstituicaoTributaria10.Codigo;
                            nfeItem.ValorBcIcmsSt = icms10.vBCST.ConvertToDecimal();
                            nfeItem.AliquotaIcmsSt = icms10.pICMSST.ConvertToDecimal();
                            nfeItem.ValorIcms = icms10.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms10.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            var icms20 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS20;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzida20.Codigo;
                            nfeItem.ValorBcIcms = icms20.vBC.ConvertToDecimal();
                            nfeItem.AliquotaIcms = icms20.pICMS.ConvertToDecimal();
                            nfeItem.ValorIcms = icms20.vICMS.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            var icms30 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS30;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.IsentaOuNaoTributadaST30.Codigo;
                            nfeItem.ValorBcIcmsSt = icms30.vBCST.ConvertToDecimal();
                            nfeItem.AliquotaIcmsSt = icms30.pICMSST.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms30.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            var icms40 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS40;
                            nfeItem.CstIcmsOrigem = icms40.CST.ToString().Right(2);
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Diferimento51.Codigo;
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            nfeItem.CstIcmsOrigem = CstIcmsVO.CobradoAnteriormenteST60.Codigo;
                        }

                        // CST 70 again takes only its substitution base, rate and value.
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            var icms70 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS70;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.BaseReduzidaST70.Codigo;
                            nfeItem.ValorBcIcmsSt = icms70.vBCST.ConvertToDecimal();
                            nfeItem.AliquotaIcmsSt = icms70.pICMSST.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icms70.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            var icms90 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMS90;
                            nfeItem.CstIcmsOrigem = CstIcmsVO.Outras90.Codigo;
                            nfeItem.ValorBcIcms = icms90.vBC.ConvertToDecimal();
                            nfeItem.AliquotaIcms = icms90.pICMS.ConvertToDecimal();
                            nfeItem.ValorIcms = icms90.vICMS.ConvertToDecimal();
                        }

                        // In this layout, the shared-operation group fills ValorBcIcms,
                        // AliquotaIcms and ValorIcms from its own ICMS fields. It does not read a
                        // substitution value, so it adds nothing to ValorIcmsSt.
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            var icmsPart = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMSPart;
                            nfeItem.ValorBcIcms = icmsPart.vBC.ConvertToDecimal();
                            nfeItem.AliquotaIcms = icmsPart.pICMS.ConvertToDecimal();
                            nfeItem.ValorIcms = icmsPart.vICMS.ConvertToDecimal();
                        }

                        // The substitution-retained case and several Simples Nacional cases only
                        // zero the own ICMS value.
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            var icmsSn201 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMSSN201;
                            nfeItem.ValorIcmsSt = icmsSn201.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            var icmsSn202 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMSSN202;
                            nfeItem.ValorIcmsSt = icmsSn202.vICMSST.ConvertToDecimal();
                        }

                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            nfeItem.ValorIcms = 0;
                        }

                        // SN900 reads both the own and the substitution value.
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            var icmsSn900 = icms.Item as nfe400.TNFeInfNFeDetImpostoICMSICMSSN900;
                            nfeItem.ValorIcms = icmsSn900.vICMS.ConvertToDecimal();
                            nfeItem.ValorIcmsSt = icmsSn900.vICMSST.ConvertToDecimal();
                        }


                    }

                    // TIpi is read as in 3.10.
                    if (possibleIcms.GetType() == typeof(nfe400.TIpi))
                    {
                        var ipi = possibleIcms as nfe400.TIpi;

                        if (ipi.Item.GetType() == typeof(nfe400.TIpiIPITrib))
                        {
                            var ipiTrib = ipi.Item as nfe400.TIpiIPITrib;
                            nfeItem.ValorIpi = ipiTrib.vIPI.ConvertToDecimal();
                        }

                        if (ipi.Item.GetType() == typeof(nfe400.TIpiIPINT))
                        {
                            nfeItem.ValorIpi = 0;
                        }
                    }
                }

                // PIS and COFINS below follow the same class-by-class rules as in the other two
                // layouts.
                if (item.imposto.PIS != null)
                {
                    var pisItem = item.imposto.PIS;

                    if (pisItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISAliq))
                    {
                        var pis = pisItem.Item as nfe400.TNFeInfNFeDetImpostoPISPISAliq;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.vBC.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.pPIS.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    if (pisItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISQtde))
                    {
                        var pis = pisItem.Item as nfe400.TNFeInfNFeDetImpostoPISPISQtde;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                        nfeItem.ValorBcPis = pis.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaPis = pis.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    if (pisItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISNT))
                    {
                        var pis = pisItem.Item as nfe400.TNFeInfNFeDetImpostoPISPISNT;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);
                    }

                    if (pisItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISOutr))
                    {
                        var pis = pisItem.Item as nfe400.TNFeInfNFeDetImpostoPISPISOutr;
                        nfeItem.CstPis = pis.CST.ToString().Right(2);

                        // Parallel arrays: index i of ItemsElementName names the value at index i
                        // of Items.
                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe400.ItemsChoiceType1.pPIS:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType1.qBCProd:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType1.vAliqProd:
                                    nfeItem.AliquotaPis = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType1.vBC:
                                    nfeItem.ValorBcPis = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorPis = pis.vPIS.ConvertToDecimal();
                    }

                    // PISST fills only the St fields.
                    if (pisItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISST))
                    {
                        var pis = pisItem.Item as nfe400.TNFeInfNFeDetImpostoPISST;

                        for (var i = 0; i < pis.ItemsElementName.Length; i++)
                        {
                            switch (pis.ItemsElementName[i])
                            {
                                case nfe400.ItemsChoiceType2.pPIS:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType2.qBCProd:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType2.vAliqProd:
                                    nfeItem.AliquotaPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType2.vBC:
                                    nfeItem.ValorBcPisSt = pis.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorPisSt = pis.vPIS.ConvertToDecimal();
                    }
                }

                if (item.imposto.COFINS != null)
                {
                    var cofinsItem = item.imposto.COFINS;

                    if (cofinsItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSAliq))
                    {
                        var cofins = cofinsItem.Item as nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSAliq;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.vBC.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.pCOFINS.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSQtde))
                    {
                        var cofins = cofinsItem.Item as nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSQtde;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                        nfeItem.ValorBcCofins = cofins.qBCProd.ConvertToDecimal();
                        nfeItem.AliquotaCofins = cofins.vAliqProd.ConvertToDecimal();
                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSNT))
                    {
                        var cofins = cofinsItem.Item as nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSNT;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);
                    }

                    // COFINSOutr is read through the parallel arrays: rate-like values go into
                    // AliquotaCofins and base-like values into ValorBcCofins.
                    if (cofinsItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSOutr))
                    {
                        var cofins = cofinsItem.Item as nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSOutr;
                        nfeItem.CstCofins = cofins.CST.ToString().Right(2);

                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe400.ItemsChoiceType3.pCOFINS:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType3.qBCProd:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType3.vAliqProd:
                                    nfeItem.AliquotaCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType3.vBC:
                                    nfeItem.ValorBcCofins = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofins = cofins.vCOFINS.ConvertToDecimal();
                    }

                    if (cofinsItem.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSST))
                    {
                        var cofins = cofinsItem.Item as nfe400.TNFeInfNFeDetImpostoCOFINSST;

                        for (var i = 0; i < cofins.ItemsElementName.Length; i++)
                        {
                            switch (cofins.ItemsElementName[i])
                            {
                                case nfe400.ItemsChoiceType4.pCOFINS:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType4.qBCProd:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType4.vAliqProd:
                                    nfeItem.AliquotaCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                                case nfe400.ItemsChoiceType4.vBC:
                                    nfeItem.ValorBcCofinsSt = cofins.Items[i].ConvertToDecimal();
                                    break;
                            }
                        }

                        nfeItem.ValorCofinsSt = cofins.vCOFINS.ConvertToDecimal();
                    }
                }

                // The same total as before. For example, Valor 200, IPI 10, ICMS-ST 0, freight 5,
                // no insurance or other expenses, and discount 15 give a surcharge total of 0, so
                // ValorLiquido stays 200.
                nfeItem.ValorAcrescimosEDescontos = nfeItem.ValorIpi + nfeItem.ValorIcmsSt + nfeItem.ValorFrete + nfeItem.ValorSeguro + nfeItem.ValorOutrasDespesas - nfeItem.ValorDesconto;
                nfeItem.ValorLiquido = nfeItem.Valor + nfeItem.ValorAcrescimosEDescontos;

                // The classification uses empresa.Id, so empresa must be non-null as soon as there
                // is at least one item.
                nfeItem.ClassificacaoContabil = new ClassificacaoContabilFactory().CriaClassificacao(empresa.Id, nfeItem.ValorLiquido);
            }

            // The withholdings are rebuilt last, after the items, as in the other readers.
            dto.Retencoes = new NotaFiscalDeCompraDTO.RetencoesDeImpostos { Itens = new List<NotaFiscalDeCompraDTO.Retencao>() };
            dto.MergeRetencoes(Constants.Constants.NomeDeImposto.NomesDeImpostosComRetencao);

            // The retTrib totals are mapped by name onto the merged entries.
            if (nfe.total.retTrib != null)
            {
                dto.ExtraiRetencao("IRPJ").Valor = nfe.total.retTrib.vIRRF.ConvertToDecimal();
                dto.ExtraiRetencao("PIS").Valor = nfe.total.retTrib.vRetPIS.ConvertToDecimal();
                dto.ExtraiRetencao("COFINS").Valor = nfe.total.retTrib.vRetCOFINS.ConvertToDecimal();
                dto.ExtraiRetencao("CSLL").Valor = nfe.total.retTrib.vRetCSLL.ConvertToDecimal();
                dto.ExtraiRetencao("INSS").Valor = nfe.total.retTrib.vRetPrev.ConvertToDecimal();
            }

            return dto;
        }

        /// <summary>
        /// Builds one item that stands for a whole purchase order. The quantity is fixed at 1 and
        /// the unit price is the order's gross value, so the order total becomes a single line.
        /// itemDeEstoque, its Unidade and its Grupo must all be non-null, because Unidade and Grupo
        /// are dereferenced directly.
        /// </summary>
        public NotaFiscalDeCompraDTO.Item CriaItem(OrdemDeCompraJMKDTO ordem, NotaFiscalDeCompraDTO nota, ItemDeEstoqueDTO itemDeEstoque)
        {
            // Id 0 marks a new item, and the currency id is fixed at 1. Discounts are subtracted
            // once: with ValorBruto 500 and ValorDosDescontos 50, Valor and ValorUnitario stay
            // 500, while ValorLiquido and the average unit value are 450 and the classification is
            // requested for 450. A note without IdEmpresa is classified under company id 0.
            // ValorNaoReembolsavel is set to 0 here; the order's non-reimbursable amount becomes
            // its own item through CriaItemDeDespesaNaoReembolsavel.
            var item = new NotaFiscalDeCompraDTO.Item
            {
                Id = 0,
                IdCliente = ordem.IdCliente,
                IdItem = itemDeEstoque?.Id,
                NomeDoItemDeEstoque = itemDeEstoque == null ? string.Empty : itemDeEstoque.Nome,
                IdContaEstoque = itemDeEstoque?.Grupo.IdContaContabil,
                IdContaCustoDespesa = itemDeEstoque?.Grupo.IdCustoDespesa,
                IdNota = nota.Id,
                IdMoedaDaOrdemDeCompra = 1,
                IdUnidade = itemDeEstoque.Unidade.Id,
                AbreviaturaDaUnidade = itemDeEstoque.Unidade.Abreviatura,
                FatorDeConversaoParaKg = itemDeEstoque.Unidade.FatorDeConversaoParaKg,
                Especificacoes = itemDeEstoque.Nome,
                Quantidade = 1,
                IdItemDeOrdemDeCompra = ordem.IdItemDeOrdem,
                IdOrdemDeCompra = ordem.IdOrdem,
                Destino = "Consumo",
                NumeroDoPedido = ordem.NumeroDaOS,
                ValorUnitario = ordem.ValorBruto,
                ValorDesconto = ordem.ValorDosDescontos,
                Valor = ordem.ValorBruto,
                ValorLiquido = ordem.ValorBruto - ordem.ValorDosDescontos,
                ValorUnitarioMedioDaOrdemDeCompra = ordem.ValorBruto - ordem.ValorDosDescontos,
                ValorNaoReembolsavel = 0m,
                ClassificacaoContabil = new ClassificacaoContabilFactory().CriaClassificacao(nota.IdEmpresa ?? 0, ordem.ValorBruto - ordem.ValorDosDescontos)
            };

            return item;
        }

        /// <summary>
        /// Companion to CriaItem for the order's non-reimbursable expenses. It builds a second
        /// single-unit line whose every amount is ordem.ValorNaoReembolsavel, with no discount and
        /// no stock or cost account ids. itemDeEstoque and its Unidade must again be non-null.
        /// </summary>
        public NotaFiscalDeCompraDTO.Item CriaItemDeDespesaNaoReembolsavel(OrdemDeCompraJMKDTO ordem, NotaFiscalDeCompraDTO nota, ItemDeEstoqueDTO itemDeEstoque)
        {
            // Especificacoes puts a prefix before the stock item's name, so an item named X reads
            // DESPESAS NÃO REEMBOLSÁVEIS X. With a non-reimbursable value of 120, ValorUnitario,
            // Valor, ValorLiquido and the average unit value are all 120, and the classification
            // is requested for 120 under nota.IdEmpresa, or 0 when that is null.
            var item = new NotaFiscalDeCompraDTO.Item
            {
                Id = 0,
                IdItem = itemDeEstoque?.Id,
                NomeDoItemDeEstoque = itemDeEstoque == null ? string.Empty : itemDeEstoque.Nome,
                IdNota = nota.Id,
                IdCliente = ordem.IdCliente,
                IdMoedaDaOrdemDeCompra = 1,
                IdUnidade = itemDeEstoque.Unidade.Id,
                AbreviaturaDaUnidade = itemDeEstoque.Unidade.Abreviatura,
                FatorDeConversaoParaKg = itemDeEstoque.Unidade.FatorDeConversaoParaKg,
                Especificacoes = $"DESPESAS NÃO REEMBOLSÁVEIS {itemDeEstoque.Nome}",
                Quantidade = 1,
                IdItemDeOrdemDeCompra = ordem.IdItemDeOrdem,
                IdOrdemDeCompra = ordem.IdOrdem,
                Destino = "Consumo",
                NumeroDoPedido = ordem.NumeroDaOS,
                ValorUnitario = ordem.ValorNaoReembolsavel,
                Valor = ordem.ValorNaoReembolsavel,
                ValorLiquido = ordem.ValorNaoReembolsavel,
                ValorUnitarioMedioDaOrdemDeCompra = ordem.ValorNaoReembolsavel,
                ClassificacaoContabil = new ClassificacaoContabilFactory().CriaClassificacao(nota.IdEmpresa ?? 0, ordem.ValorNaoReembolsavel)
            };

            return item;
        }
    }
}

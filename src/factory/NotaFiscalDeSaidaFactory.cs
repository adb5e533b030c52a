/*
 * Converts either a parsed NF-e document (layout 2.00, 3.10 or 4.00) or a finished outbound scale
 * weighing into a NotaFiscalDeSaidaDTO. Each XML overload does the same steps in the same order.
 * It rejects notes whose environment is not Item1. It then looks up the registered inscrição
 * estadual and natureza de operação in the lists it is given, and throws if either is missing.
 * Next it copies the header and adds the installments under cobr, the transport volumes and one
 * Item per det, reading each item's ICMS, IPI, PIS and COFINS values by testing the runtime type
 * of the schema choice element. The weighing overload checks the weighing's state and builds a
 * note with one item and one volume from it. No state is kept between calls, and each call builds
 * a new DTO.
 */
using DataTransfer.DTO;
using Infra.TypeExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using EntradaNFe_200 = nfe200.TNFeInfNFe;
using EntradaNFe_310 = nfe310.TNFeInfNFe;
using EntradaNFe_400 = nfe400.TNFeInfNFe;

namespace Domain.factory
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls. The three XML overloads differ
    /// only in the schema namespace of their types, in the date fields they read and trim, in how
    /// CFOP is turned into an int, and in the type name of the IPI group.
    /// </summary>
    public class NotaFiscalDeSaidaFactory
    {
        /// <summary>
        /// Maps an NF-e 2.00 infNFe. nfe, both lists, and nfe.ide, nfe.emit, nfe.dest and nfe.det
        /// must not be null, since they are dereferenced without checks. Every rule that fails
        /// throws a plain Exception with a Portuguese message and stops the whole mapping, so a
        /// partly built DTO is never returned.
        /// </summary>
        public NotaFiscalDeSaidaDTO Cria(EntradaNFe_200 nfe, Constants.VO.TipoDeNotaFiscalDeSaidaVO tipo, IEnumerable<InscricaoEstadualDTO> inscricoesEstaduais, IEnumerable<NaturezaDeOperacaoDTO> naturezasDeOperacoes)
        {
            // Only the environment value Item1 passes. Any other tpAmb aborts before the lookups
            // run, with the homologação message.
            if (nfe.ide.tpAmb != nfe200.TAmb.Item1) { throw new Exception("Nota fiscal emitida em ambiente de homologação não pode ser importada!"); }

            // Only the registered number is stripped to digits, while emit.IE is compared as it
            // comes. So a registered '12.345.678' matches an IE of '12345678' but not one written
            // with dots. The series must also be equal as text, so '1' and '001' differ. If
            // several entries match, the first one in enumeration order is used.
            InscricaoEstadualDTO inscricaoEstadual = inscricoesEstaduais.FirstOrDefault(i => i.Numero.RemoveNonNumericChars() == nfe.emit.IE && i.SerieNF == nfe.ide.serie);
            // One message covers both causes, because a missing number and a series mismatch fail
            // the same lookup.
            if (inscricaoEstadual == null) { throw new Exception("Inscrição estadual " + nfe.emit.IE + " não encontrada ou série cadastrada para a inscrição é diferente da que consta na nota!"); }

            // Matching ignores surrounding spaces and letter case, so ' Venda ' matches 'VENDA'.
            // ToUpper uses the current culture. Descricao on any entry and natOp must be non-null,
            // or the lambda throws before a match is found.
            NaturezaDeOperacaoDTO naturezaDeOperacao = naturezasDeOperacoes.FirstOrDefault(n => n.Descricao.Trim().ToUpper() == nfe.ide.natOp.Trim().ToUpper());
            if (naturezaDeOperacao == null) { throw new Exception("Natureza de operação " + nfe.ide.natOp + " não encontrada!"); }

            // TipoDeNotaFiscal is Entrada only when tpNF is Item0; every other value maps to
            // Saida. NumeroNotaFiscal drops dots, so '1.234' becomes '1234'. ChaveDeAcesso skips
            // the first three characters of Id and takes the next 44, so Id must be at least 47
            // characters long. In this layout dEmi and dSaiEnt are not cut to .Date. When dSaiEnt
            // is null, the exit date falls back to the issue date. IdEmpresa is not set by the XML
            // overloads.
            NotaFiscalDeSaidaDTO notaFiscalDeSaida = new NotaFiscalDeSaidaDTO
            {
                Tipo = tipo,
                TipoDeNotaFiscal = nfe.ide.tpNF == nfe200.TNFeInfNFeIdeTpNF.Item0 ? Constants.VO.TipoDeNotaFiscalVO.Entrada.Id : Constants.VO.TipoDeNotaFiscalVO.Saida.Id,
                DataDeEmissao = Convert.ToDateTime(nfe.ide.dEmi),
                DataDeSaida = nfe.ide.dSaiEnt == null ? Convert.ToDateTime(nfe.ide.dEmi) : Convert.ToDateTime(nfe.ide.dSaiEnt),
                NumeroNotaFiscal = nfe.ide.nNF.Replace(".", ""),
                SerieNotaFiscal = nfe.ide.serie,
                CnpjCpfDaEmpresa = nfe.emit.Item,
                NumeroDaInscricaoEstadual = nfe.emit.IE.RemoveNonNumericChars(),
                NomeDaEmpresa = nfe.emit.xNome,
                CnpjCpfDoCliente = nfe.dest.Item,
                NomeDoCliente = nfe.dest.xNome,
                NumeroDaInscricaoEstadualDoCliente = nfe.dest.IE,
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                IdNaturezaDeOperacao = naturezaDeOperacao.Id,
                DescricaoNaturezaDeOperacao = naturezaDeOperacao.Descricao,
                IdInscricaoEstadual = inscricaoEstadual.Id,
                DescricaoDaInscricaoEstadual = inscricaoEstadual.Descricao
            };

            // count is computed once in the loop header. It is 0 when cobr or its dup array is
            // null, so a note without billing gets no installments and nfe.cobr.dup is never
            // indexed.
            for (int count = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length, i = 0; i < count; i++)
            {
                nfe200.TNFeInfNFeCobrDup duplicata = nfe.cobr.dup[i];
                // A missing dVenc means the installment is due on the issue date already set on
                // the header. A missing nDup gives an empty string and a missing vDup gives 0.
                // Otherwise nDup goes through MyString.LimitLength with 10, and vDup has its dot
                // turned into a comma before Convert.ToDecimal, which parses with the current
                // culture. Under a culture that uses the dot for thousands, '150.75' unchanged
                // would read as 15075; after the replace, '150,75' reads as 150.75.
                NotaFiscalDeSaidaDTO.Duplicata duplicataParaGravar = new NotaFiscalDeSaidaDTO.Duplicata
                {
                    DataVencimento = duplicata.dVenc == null ? notaFiscalDeSaida.DataDeEmissao : Convert.ToDateTime(duplicata.dVenc),
                    NumeroParcela = duplicata.nDup == null ? String.Empty : MyString.LimitLength(duplicata.nDup, 10),
                    Valor = duplicata.vDup == null ? 0m : Convert.ToDecimal(duplicata.vDup.Replace(".", ","))
                };

                // Installments keep the order of cobr.dup.
                notaFiscalDeSaida.Duplicatas.Add(duplicataParaGravar);
            }

            // Same null guard as for installments: no transp or no vol array means no volumes.
            for (int count = nfe.transp == null || nfe.transp.vol == null ? 0 : nfe.transp.vol.Length, i = 0; i < count; i++)
            {
                nfe200.TNFeInfNFeTranspVol volume = nfe.transp.vol[i];
                // Unlike installments, missing volume values stay null instead of becoming 0. qVol
                // is parsed by Convert.ToInt32 with no separator change, so it must be a whole
                // number such as '3'. esp is copied as is, null included.
                NotaFiscalDeSaidaDTO.Volume volumeParaGravar = new NotaFiscalDeSaidaDTO.Volume
                {
                    Quantidade = volume.qVol == null ? new int?() : Convert.ToInt32(volume.qVol),
                    Especie = volume.esp,
                    PesoBruto = volume.pesoB == null ? new decimal?() : Convert.ToDecimal(volume.pesoB.Replace(".", ",")),
                    PesoLiquido = volume.pesoL == null ? new decimal?() : Convert.ToDecimal(volume.pesoL.Replace(".", ","))
                };

                notaFiscalDeSaida.Volumes.Add(volumeParaGravar);
            }

            // nfe.det must be non-null, since foreach over a null array throws. An empty array
            // gives a note with no items. Each det is built from its prod values first, and then
            // its taxes are filled in.
            foreach (nfe200.TNFeInfNFeDet det in nfe.det)
            {
                // qCom, vUnCom and vProd are required, because Replace is called on them with no
                // null check; the four optional charges fall back to 0. ValorUnitario is rounded
                // to 4 decimals with Math.Round's default to-even rule, so 1.23455 becomes 1.2346
                // and 1.23445 becomes 1.2344. CfopSaida parses four characters of the CFOP value's
                // text starting at index 4, so that text must be at least 8 characters long; a
                // text such as 'Item5102' would give 5102.
                NotaFiscalDeSaidaDTO.Item itemParaGravar = new NotaFiscalDeSaidaDTO.Item
                {
                    CodigoDoItem = det.prod.cProd,
                    Especificacoes = det.prod.xProd,
                    AbreviaturaDaUnidadeDeMedida = det.prod.uCom,
                    Quantidade = Convert.ToDecimal(det.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(det.prod.vUnCom.Replace(".", ",")), 4),
                    ValorTotal = Convert.ToDecimal(det.prod.vProd.Replace(".", ",")),
                    ValorFrete = det.prod.vFrete == null ? 0m : Convert.ToDecimal(det.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = det.prod.vSeg == null ? 0m : Convert.ToDecimal(det.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = det.prod.vOutro == null ? 0m : Convert.ToDecimal(det.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = det.prod.vDesc == null ? 0m : Convert.ToDecimal(det.prod.vDesc.Replace(".", ",")),
                    CfopSaida = Convert.ToInt32(det.prod.CFOP.ToString().Substring(4, 4))
                };

                // imposto.Items holds several tax groups in one array. Only the ICMS and IPI
                // entries are read, and any other entry is skipped. The checks compare exact
                // runtime types, so a subclass of a listed type would not match.
                foreach (object o in det.imposto.Items)
                {
                    if (o.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMS))
                    {
                        // icms.Item holds exactly one ICMS group, so at most one of the ifs below
                        // runs even though they are not chained with else. icms.Item must be
                        // non-null, or GetType throws. A group type not listed leaves both ICMS
                        // fields as the Item started.
                        nfe200.TNFeInfNFeDetImpostoICMS icms = (nfe200.TNFeInfNFeDetImpostoICMS)o;
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS00)) { nfe200.TNFeInfNFeDetImpostoICMSICMS00 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS00)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        // Groups that carry both an own and a substitution value, such as 10, 70,
                        // 90, Part and SN900, fill both ValorIcms and ValorIcmsSt.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS10)) { nfe200.TNFeInfNFeDetImpostoICMSICMS10 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS10)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS20)) { nfe200.TNFeInfNFeDetImpostoICMSICMS20 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS20)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        // Group 30 fills only ValorIcmsSt, and ValorIcms keeps the value the Item
                        // started with.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS30)) { nfe200.TNFeInfNFeDetImpostoICMSICMS30 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS30)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        // Groups 40, 51 and 60 set ValorIcms to 0 and leave ValorIcmsSt untouched.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS40)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS51)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS60)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS70)) { nfe200.TNFeInfNFeDetImpostoICMSICMS70 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS70)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMS90)) { nfe200.TNFeInfNFeDetImpostoICMSICMS90 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMS90)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSPart)) { nfe200.TNFeInfNFeDetImpostoICMSICMSPart XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMSPart)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        // ICMSST, SN101, SN102 and SN500 also set only ValorIcms to 0.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSST)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN101)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN102)) { itemParaGravar.ValorIcms = 0m; }
                        // SN201 and SN202 are read like group 30: only the substitution value is
                        // taken.
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN201)) { nfe200.TNFeInfNFeDetImpostoICMSICMSSN201 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMSSN201)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN202)) { nfe200.TNFeInfNFeDetImpostoICMSICMSSN202 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMSSN202)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN500)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoICMSICMSSN900)) { nfe200.TNFeInfNFeDetImpostoICMSICMSSN900 XSD = ((nfe200.TNFeInfNFeDetImpostoICMSICMSSN900)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                    }
                    // IPI is read from the same Items array. IPITrib supplies vIPI and IPINT sets
                    // 0. If neither type matches, or no IPI entry exists, ValorIpi keeps its
                    // initial value.
                    if (o.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPI))
                    {
                        nfe200.TNFeInfNFeDetImpostoIPI ipi = (nfe200.TNFeInfNFeDetImpostoIPI)o;
                        if (ipi.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPIIPITrib)) { nfe200.TNFeInfNFeDetImpostoIPIIPITrib XSD = ((nfe200.TNFeInfNFeDetImpostoIPIIPITrib)ipi.Item); itemParaGravar.ValorIpi = XSD.vIPI.ConvertToDecimal(); }
                        if (ipi.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoIPIIPINT)) { itemParaGravar.ValorIpi = 0m; }
                    }
                }

                // PIS is a separate property of imposto, not an entry in Items. When it is null,
                // ValorPis is left unchanged. The Aliq, Qtde and Outr shapes all carry vPIS, and
                // NT means 0.
                nfe200.TNFeInfNFeDetImpostoPIS PIS = det.imposto.PIS;
                if (PIS != null)
                {
                    if (PIS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISAliq)) { nfe200.TNFeInfNFeDetImpostoPISPISAliq XSD = ((nfe200.TNFeInfNFeDetImpostoPISPISAliq)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISQtde)) { nfe200.TNFeInfNFeDetImpostoPISPISQtde XSD = ((nfe200.TNFeInfNFeDetImpostoPISPISQtde)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISNT)) { itemParaGravar.ValorPis = 0m; }
                    if (PIS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoPISPISOutr)) { nfe200.TNFeInfNFeDetImpostoPISPISOutr XSD = ((nfe200.TNFeInfNFeDetImpostoPISPISOutr)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                }

                // PISST has a single shape, so vPIS is read directly without a type check.
                nfe200.TNFeInfNFeDetImpostoPISST PIS_ST = det.imposto.PISST;
                if (PIS_ST != null)
                {
                    itemParaGravar.ValorPisSt = PIS_ST.vPIS.ConvertToDecimal();
                }

                // COFINS follows the same four cases as PIS, and COFINSST below is read directly
                // like PISST.
                nfe200.TNFeInfNFeDetImpostoCOFINS COFINS = det.imposto.COFINS;
                if (COFINS != null)
                {
                    if (COFINS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)) { nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSAliq XSD = ((nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)) { nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSQtde XSD = ((nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSNT)) { itemParaGravar.ValorCofins = 0m; }
                    if (COFINS.Item.GetType() == typeof(nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)) { nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSOutr XSD = ((nfe200.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                }

                nfe200.TNFeInfNFeDetImpostoCOFINSST COFINS_ST = det.imposto.COFINSST;
                if(COFINS_ST!=null)
                {
                    itemParaGravar.ValorCofinsSt = COFINS_ST.vCOFINS.ConvertToDecimal();
                }

                // These two calculations run only after every price and tax field of the item has
                // been assigned, and always in this order.
                itemParaGravar.CalculaValorAcrescimosEDescontos();
                itemParaGravar.CalculaValorLiquido();

                // Items are appended, so they keep the order of the note's det.
                notaFiscalDeSaida.Itens.Add(itemParaGravar);
            }

            // Reaching this point means both lookups succeeded, so the returned note always
            // carries the matched inscrição and natureza ids and descriptions.
            return notaFiscalDeSaida;
        }

        /// <summary>
        /// Same mapping for layout 3.10. The visible differences are that the dates come from dhEmi
        /// and dhSaiEnt and keep only the day, and that IPI arrives as TIpi.
        /// </summary>
        public NotaFiscalDeSaidaDTO Cria(EntradaNFe_310 nfe, Constants.VO.TipoDeNotaFiscalDeSaidaVO tipo, IEnumerable<InscricaoEstadualDTO> inscricoesEstaduais, IEnumerable<NaturezaDeOperacaoDTO> naturezasDeOperacoes)
        {
            // The environment enum is TAmb of the 3.10 namespace, and the rule is the same:
            // anything other than Item1 throws.
            if (nfe.ide.tpAmb != nfe310.TAmb.Item1) { throw new Exception("Nota fiscal emitida em ambiente de homologação não pode ser importada!"); }

            // Same lookup rules as in the 2.00 overload: only the registered number is stripped,
            // and the series must match as text.
            InscricaoEstadualDTO inscricaoEstadual = inscricoesEstaduais.FirstOrDefault(i => i.Numero.RemoveNonNumericChars() == nfe.emit.IE && i.SerieNF == nfe.ide.serie);
            if (inscricaoEstadual == null) { throw new Exception("Inscrição estadual " + nfe.emit.IE + " não encontrada ou série cadastrada para a inscrição é diferente da que consta na nota!"); }

            NaturezaDeOperacaoDTO naturezaDeOperacao = naturezasDeOperacoes.FirstOrDefault(n => n.Descricao.Trim().ToUpper() == nfe.ide.natOp.Trim().ToUpper());
            if (naturezaDeOperacao == null) { throw new Exception("Natureza de operação " + nfe.ide.natOp + " não encontrada!"); }

            // dhEmi and dhSaiEnt are date-times, and .Date drops the time after parsing. When the
            // text carries a UTC offset, Convert.ToDateTime first converts it to local time, so
            // the day kept is the local calendar day, which near midnight can differ from the day
            // written in the XML.
            NotaFiscalDeSaidaDTO notaFiscalDeSaida = new NotaFiscalDeSaidaDTO
            {
                Tipo = tipo,
                TipoDeNotaFiscal = nfe.ide.tpNF == nfe310.TNFeInfNFeIdeTpNF.Item0 ? Constants.VO.TipoDeNotaFiscalVO.Entrada.Id : Constants.VO.TipoDeNotaFiscalVO.Saida.Id,
                DataDeEmissao = Convert.ToDateTime(nfe.ide.dhEmi).Date,
                DataDeSaida = nfe.ide.dhSaiEnt == null ? Convert.ToDateTime(nfe.ide.dhEmi).Date : Convert.ToDateTime(nfe.ide.dhSaiEnt).Date,
                NumeroNotaFiscal = nfe.ide.nNF.Replace(".", ""),
                SerieNotaFiscal = nfe.ide.serie,
                CnpjCpfDaEmpresa = nfe.emit.Item,
                NumeroDaInscricaoEstadual = nfe.emit.IE.RemoveNonNumericChars(),
                NomeDaEmpresa = nfe.emit.xNome,
                CnpjCpfDoCliente = nfe.dest.Item,
                NomeDoCliente = nfe.dest.xNome,
                NumeroDaInscricaoEstadualDoCliente = nfe.dest.IE,
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                IdNaturezaDeOperacao = naturezaDeOperacao.Id,
                DescricaoNaturezaDeOperacao = naturezaDeOperacao.Descricao,
                IdInscricaoEstadual = inscricaoEstadual.Id,
                DescricaoDaInscricaoEstadual = inscricaoEstadual.Descricao
            };

            // Installments use the same fallbacks as in 2.00. A missing dVenc takes the issue
            // date, which in this layout has no time part.
            for (int count = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length, i = 0; i < count; i++)
            {
                nfe310.TNFeInfNFeCobrDup duplicata = nfe.cobr.dup[i];
                NotaFiscalDeSaidaDTO.Duplicata duplicataParaGravar = new NotaFiscalDeSaidaDTO.Duplicata
                {
                    DataVencimento = duplicata.dVenc == null ? notaFiscalDeSaida.DataDeEmissao : Convert.ToDateTime(duplicata.dVenc),
                    NumeroParcela = duplicata.nDup == null ? String.Empty : MyString.LimitLength(duplicata.nDup, 10),
                    Valor = duplicata.vDup == null ? 0m : Convert.ToDecimal(duplicata.vDup.Replace(".", ","))
                };

                notaFiscalDeSaida.Duplicatas.Add(duplicataParaGravar);
            }

            // Volumes follow the 2.00 rules: null fields stay null and qVol must be a whole
            // number.
            for (int count = nfe.transp == null || nfe.transp.vol == null ? 0 : nfe.transp.vol.Length, i = 0; i < count; i++)
            {
                nfe310.TNFeInfNFeTranspVol volume = nfe.transp.vol[i];
                NotaFiscalDeSaidaDTO.Volume volumeParaGravar = new NotaFiscalDeSaidaDTO.Volume
                {
                    Quantidade = volume.qVol == null ? new int?() : Convert.ToInt32(volume.qVol),
                    Especie = volume.esp,
                    PesoBruto = volume.pesoB == null ? new decimal?() : Convert.ToDecimal(volume.pesoB.Replace(".", ",")),
                    PesoLiquido = volume.pesoL == null ? new decimal?() : Convert.ToDecimal(volume.pesoL.Replace(".", ","))
                };

                notaFiscalDeSaida.Volumes.Add(volumeParaGravar);
            }

            // Items are built exactly as in the 2.00 overload, including the CFOP substring and
            // the rounding of the unit price to 4 decimals.
            foreach (nfe310.TNFeInfNFeDet det in nfe.det)
            {
                NotaFiscalDeSaidaDTO.Item itemParaGravar = new NotaFiscalDeSaidaDTO.Item
                {
                    CodigoDoItem = det.prod.cProd,
                    Especificacoes = det.prod.xProd,
                    AbreviaturaDaUnidadeDeMedida = det.prod.uCom,
                    Quantidade = Convert.ToDecimal(det.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(det.prod.vUnCom.Replace(".", ",")), 4),
                    ValorTotal = Convert.ToDecimal(det.prod.vProd.Replace(".", ",")),
                    ValorFrete = det.prod.vFrete == null ? 0m : Convert.ToDecimal(det.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = det.prod.vSeg == null ? 0m : Convert.ToDecimal(det.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = det.prod.vOutro == null ? 0m : Convert.ToDecimal(det.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = det.prod.vDesc == null ? 0m : Convert.ToDecimal(det.prod.vDesc.Replace(".", ",")),
                    CfopSaida = Convert.ToInt32(det.prod.CFOP.ToString().Substring(4, 4))
                };

                // The ICMS groups are read as in the 2.00 overload, with the same
                // at-most-one-match behaviour. Only the IPI group type is named differently.
                foreach (object o in det.imposto.Items)
                {
                    if (o.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMS))
                    {
                        nfe310.TNFeInfNFeDetImpostoICMS icms = (nfe310.TNFeInfNFeDetImpostoICMS)o;
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS00)) { nfe310.TNFeInfNFeDetImpostoICMSICMS00 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS00)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS10)) { nfe310.TNFeInfNFeDetImpostoICMSICMS10 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS10)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS20)) { nfe310.TNFeInfNFeDetImpostoICMSICMS20 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS20)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS30)) { nfe310.TNFeInfNFeDetImpostoICMSICMS30 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS30)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS40)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS51)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS60)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS70)) { nfe310.TNFeInfNFeDetImpostoICMSICMS70 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS70)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMS90)) { nfe310.TNFeInfNFeDetImpostoICMSICMS90 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMS90)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSPart)) { nfe310.TNFeInfNFeDetImpostoICMSICMSPart XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMSPart)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSST)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN101)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN102)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN201)) { nfe310.TNFeInfNFeDetImpostoICMSICMSSN201 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMSSN201)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN202)) { nfe310.TNFeInfNFeDetImpostoICMSICMSSN202 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMSSN202)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN500)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoICMSICMSSN900)) { nfe310.TNFeInfNFeDetImpostoICMSICMSSN900 XSD = ((nfe310.TNFeInfNFeDetImpostoICMSICMSSN900)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                    }
                    // In this layout IPI arrives as TIpi, with IPITrib and IPINT as its two
                    // recognised shapes.
                    if (o.GetType() == typeof(nfe310.TIpi))
                    {
                        nfe310.TIpi ipi = (nfe310.TIpi)o;
                        if (ipi.Item.GetType() == typeof(nfe310.TIpiIPITrib)) { nfe310.TIpiIPITrib XSD = (nfe310.TIpiIPITrib)ipi.Item; itemParaGravar.ValorIpi = XSD.vIPI.ConvertToDecimal(); }
                        if (ipi.Item.GetType() == typeof(nfe310.TIpiIPINT)) { itemParaGravar.ValorIpi = 0m; }
                    }
                }

                // PIS, PISST, COFINS and COFINSST are read as in the 2.00 overload.
                nfe310.TNFeInfNFeDetImpostoPIS PIS = det.imposto.PIS;
                if (PIS != null)
                {
                    if (PIS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISAliq)) { nfe310.TNFeInfNFeDetImpostoPISPISAliq XSD = ((nfe310.TNFeInfNFeDetImpostoPISPISAliq)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISQtde)) { nfe310.TNFeInfNFeDetImpostoPISPISQtde XSD = ((nfe310.TNFeInfNFeDetImpostoPISPISQtde)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISNT)) { itemParaGravar.ValorPis = 0m; }
                    if (PIS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoPISPISOutr)) { nfe310.TNFeInfNFeDetImpostoPISPISOutr XSD = ((nfe310.TNFeInfNFeDetImpostoPISPISOutr)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                }

                nfe310.TNFeInfNFeDetImpostoPISST PIS_ST = det.imposto.PISST;
                if (PIS_ST != null)
                {
                    itemParaGravar.ValorPisSt = PIS_ST.vPIS.ConvertToDecimal();
                }

                nfe310.TNFeInfNFeDetImpostoCOFINS COFINS = det.imposto.COFINS;
                if (COFINS != null)
                {
                    if (COFINS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)) { nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSAliq XSD = ((nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)) { nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSQtde XSD = ((nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSNT)) { itemParaGravar.ValorCofins = 0m; }
                    if (COFINS.Item.GetType() == typeof(nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)) { nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSOutr XSD = ((nfe310.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                }

                nfe310.TNFeInfNFeDetImpostoCOFINSST COFINS_ST = det.imposto.COFINSST;
                if (COFINS_ST != null)
                {
                    itemParaGravar.ValorCofinsSt = COFINS_ST.vCOFINS.ConvertToDecimal();
                }

                // Same calculation order as in the other overloads, run before the item is added
                // to Itens.
                itemParaGravar.CalculaValorAcrescimosEDescontos();
                itemParaGravar.CalculaValorLiquido();

                notaFiscalDeSaida.Itens.Add(itemParaGravar);
            }

            return notaFiscalDeSaida;
        }

        /// <summary>
        /// Layout 4.00 version. The environment is checked against TNFeInfNFeIdeTpAmb, and CFOP is
        /// converted to int directly instead of being cut from a longer text.
        /// </summary>
        public NotaFiscalDeSaidaDTO Cria(EntradaNFe_400 nfe, Constants.VO.TipoDeNotaFiscalDeSaidaVO tipo, IEnumerable<InscricaoEstadualDTO> inscricoesEstaduais, IEnumerable<NaturezaDeOperacaoDTO> naturezasDeOperacoes)
        {
            if (nfe.ide.tpAmb != nfe400.TNFeInfNFeIdeTpAmb.Item1) { throw new Exception("Nota fiscal emitida em ambiente de homologação não pode ser importada!"); }

            // Same inscrição lookup as in the other layouts: emit.IE must already be digits only
            // to match a registered number that contains punctuation.
            InscricaoEstadualDTO inscricaoEstadual = inscricoesEstaduais.FirstOrDefault(i => i.Numero.RemoveNonNumericChars() == nfe.emit.IE && i.SerieNF == nfe.ide.serie);
            if (inscricaoEstadual == null) { throw new Exception("Inscrição estadual " + nfe.emit.IE + " não encontrada ou série cadastrada para a inscrição é diferente da que consta na nota!"); }

            // Same trimmed, case-insensitive match on the operation nature. The first match wins.
            NaturezaDeOperacaoDTO naturezaDeOperacao = naturezasDeOperacoes.FirstOrDefault(n => n.Descricao.Trim().ToUpper() == nfe.ide.natOp.Trim().ToUpper());
            if (naturezaDeOperacao == null) { throw new Exception("Natureza de operação " + nfe.ide.natOp + " não encontrada!"); }

            // The header matches the 3.10 mapping, with dates cut to the local calendar day and
            // the exit date falling back to the issue date.
            NotaFiscalDeSaidaDTO notaFiscalDeSaida = new NotaFiscalDeSaidaDTO
            {
                Tipo = tipo,
                TipoDeNotaFiscal = nfe.ide.tpNF == nfe400.TNFeInfNFeIdeTpNF.Item0 ? Constants.VO.TipoDeNotaFiscalVO.Entrada.Id : Constants.VO.TipoDeNotaFiscalVO.Saida.Id,
                DataDeEmissao = Convert.ToDateTime(nfe.ide.dhEmi).Date,
                DataDeSaida = nfe.ide.dhSaiEnt == null ? Convert.ToDateTime(nfe.ide.dhEmi).Date : Convert.ToDateTime(nfe.ide.dhSaiEnt).Date,
                NumeroNotaFiscal = nfe.ide.nNF.Replace(".", ""),
                SerieNotaFiscal = nfe.ide.serie,
                CnpjCpfDaEmpresa = nfe.emit.Item,
                NumeroDaInscricaoEstadual = nfe.emit.IE.RemoveNonNumericChars(),
                NomeDaEmpresa = nfe.emit.xNome,
                CnpjCpfDoCliente = nfe.dest.Item,
                NomeDoCliente = nfe.dest.xNome,
                NumeroDaInscricaoEstadualDoCliente = nfe.dest.IE,
                ChaveDeAcesso = nfe.Id.Substring(3, 44),
                IdNaturezaDeOperacao = naturezaDeOperacao.Id,
                DescricaoNaturezaDeOperacao = naturezaDeOperacao.Descricao,
                IdInscricaoEstadual = inscricaoEstadual.Id,
                DescricaoDaInscricaoEstadual = inscricaoEstadual.Descricao
            };

            // Installments: same null guard and fallbacks as in the earlier layouts.
            for (int count = nfe.cobr == null || nfe.cobr.dup == null ? 0 : nfe.cobr.dup.Length, i = 0; i < count; i++)
            {
                nfe400.TNFeInfNFeCobrDup duplicata = nfe.cobr.dup[i];
                NotaFiscalDeSaidaDTO.Duplicata duplicataParaGravar = new NotaFiscalDeSaidaDTO.Duplicata
                {
                    DataVencimento = duplicata.dVenc == null ? notaFiscalDeSaida.DataDeEmissao : Convert.ToDateTime(duplicata.dVenc),
                    NumeroParcela = duplicata.nDup == null ? String.Empty : MyString.LimitLength(duplicata.nDup, 10),
                    Valor = duplicata.vDup == null ? 0m : Convert.ToDecimal(duplicata.vDup.Replace(".", ","))
                };

                notaFiscalDeSaida.Duplicatas.Add(duplicataParaGravar);
            }

            // Volumes: same null guard, and missing values stay null.
            for (int count = nfe.transp == null || nfe.transp.vol == null ? 0 : nfe.transp.vol.Length, i = 0; i < count; i++)
            {
                nfe400.TNFeInfNFeTranspVol volume = nfe.transp.vol[i];
                NotaFiscalDeSaidaDTO.Volume volumeParaGravar = new NotaFiscalDeSaidaDTO.Volume
                {
                    Quantidade = volume.qVol == null ? new int?() : Convert.ToInt32(volume.qVol),
                    Especie = volume.esp,
                    PesoBruto = volume.pesoB == null ? new decimal?() : Convert.ToDecimal(volume.pesoB.Replace(".", ",")),
                    PesoLiquido = volume.pesoL == null ? new decimal?() : Convert.ToDecimal(volume.pesoL.Replace(".", ","))
                };

                notaFiscalDeSaida.Volumes.Add(volumeParaGravar);
            }

            foreach (nfe400.TNFeInfNFeDet det in nfe.det)
            {
                // CfopSaida converts det.prod.CFOP straight to int, so a value whose text is
                // '5102' gives 5102. The other fields follow the earlier layouts, including the
                // 4-decimal unit price.
                NotaFiscalDeSaidaDTO.Item itemParaGravar = new NotaFiscalDeSaidaDTO.Item
                {
                    CodigoDoItem = det.prod.cProd,
                    Especificacoes = det.prod.xProd,
                    AbreviaturaDaUnidadeDeMedida = det.prod.uCom,
                    Quantidade = Convert.ToDecimal(det.prod.qCom.Replace(".", ",")),
                    ValorUnitario = Math.Round(Convert.ToDecimal(det.prod.vUnCom.Replace(".", ",")), 4),
                    ValorTotal = Convert.ToDecimal(det.prod.vProd.Replace(".", ",")),
                    ValorFrete = det.prod.vFrete == null ? 0m : Convert.ToDecimal(det.prod.vFrete.Replace(".", ",")),
                    ValorSeguro = det.prod.vSeg == null ? 0m : Convert.ToDecimal(det.prod.vSeg.Replace(".", ",")),
                    ValorOutrasDespesas = det.prod.vOutro == null ? 0m : Convert.ToDecimal(det.prod.vOutro.Replace(".", ",")),
                    ValorDesconto = det.prod.vDesc == null ? 0m : Convert.ToDecimal(det.prod.vDesc.Replace(".", ",")),
                    CfopSaida = Convert.ToInt32(det.prod.CFOP)
                };

                // The tax groups are read as in 3.10, with ICMS checked by exact group type and
                // IPI as TIpi.
                foreach (object o in det.imposto.Items)
                {
                    if (o.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMS))
                    {
                        nfe400.TNFeInfNFeDetImpostoICMS icms = (nfe400.TNFeInfNFeDetImpostoICMS)o;
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS00)) { nfe400.TNFeInfNFeDetImpostoICMSICMS00 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS00)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS10)) { nfe400.TNFeInfNFeDetImpostoICMSICMS10 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS10)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS20)) { nfe400.TNFeInfNFeDetImpostoICMSICMS20 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS20)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS30)) { nfe400.TNFeInfNFeDetImpostoICMSICMS30 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS30)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS40)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS51)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS60)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS70)) { nfe400.TNFeInfNFeDetImpostoICMSICMS70 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS70)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMS90)) { nfe400.TNFeInfNFeDetImpostoICMSICMS90 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMS90)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSPart)) { nfe400.TNFeInfNFeDetImpostoICMSICMSPart XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMSPart)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSST)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN101)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN102)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN201)) { nfe400.TNFeInfNFeDetImpostoICMSICMSSN201 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMSSN201)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN202)) { nfe400.TNFeInfNFeDetImpostoICMSICMSSN202 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMSSN202)icms.Item); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN500)) { itemParaGravar.ValorIcms = 0m; }
                        if (icms.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoICMSICMSSN900)) { nfe400.TNFeInfNFeDetImpostoICMSICMSSN900 XSD = ((nfe400.TNFeInfNFeDetImpostoICMSICMSSN900)icms.Item); itemParaGravar.ValorIcms = XSD.vICMS.ConvertToDecimal(); itemParaGravar.ValorIcmsSt = XSD.vICMSST.ConvertToDecimal(); }
                    }
                    if (o.GetType() == typeof(nfe400.TIpi))
                    {
                        nfe400.TIpi ipi = (nfe400.TIpi)o;
                        if (ipi.Item.GetType() == typeof(nfe400.TIpiIPITrib)) { nfe400.TIpiIPITrib XSD = (nfe400.TIpiIPITrib)ipi.Item; itemParaGravar.ValorIpi = XSD.vIPI.ConvertToDecimal(); }
                        if (ipi.Item.GetType() == typeof(nfe400.TIpiIPINT)) { itemParaGravar.ValorIpi = 0m; }
                    }
                }

                // PIS, PISST, COFINS and COFINSST use the same rules as in the earlier layouts.
                nfe400.TNFeInfNFeDetImpostoPIS PIS = det.imposto.PIS;
                if (PIS != null)
                {
                    if (PIS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISAliq)) { nfe400.TNFeInfNFeDetImpostoPISPISAliq XSD = ((nfe400.TNFeInfNFeDetImpostoPISPISAliq)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISQtde)) { nfe400.TNFeInfNFeDetImpostoPISPISQtde XSD = ((nfe400.TNFeInfNFeDetImpostoPISPISQtde)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                    if (PIS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISNT)) { itemParaGravar.ValorPis = 0m; }
                    if (PIS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoPISPISOutr)) { nfe400.TNFeInfNFeDetImpostoPISPISOutr XSD = ((nfe400.TNFeInfNFeDetImpostoPISPISOutr)PIS.Item); itemParaGravar.ValorPis = XSD.vPIS.ConvertToDecimal(); }
                }

                nfe400.TNFeInfNFeDetImpostoPISST PIS_ST = det.imposto.PISST;
                if (PIS_ST != null)
                {
                    itemParaGravar.ValorPisSt = PIS_ST.vPIS.ConvertToDecimal();
                }

                nfe400.TNFeInfNFeDetImpostoCOFINS COFINS = det.imposto.COFINS;
                if (COFINS != null)
                {
                    if (COFINS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)) { nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSAliq XSD = ((nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSAliq)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)) { nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSQtde XSD = ((nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSQtde)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                    if (COFINS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSNT)) { itemParaGravar.ValorCofins = 0m; }
                    if (COFINS.Item.GetType() == typeof(nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)) { nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSOutr XSD = ((nfe400.TNFeInfNFeDetImpostoCOFINSCOFINSOutr)COFINS.Item); itemParaGravar.ValorCofins = XSD.vCOFINS.ConvertToDecimal(); }
                }

                nfe400.TNFeInfNFeDetImpostoCOFINSST COFINS_ST = det.imposto.COFINSST;
                if (COFINS_ST != null)
                {
                    itemParaGravar.ValorCofinsSt = COFINS_ST.vCOFINS.ConvertToDecimal();
                }

                // Here the item goes into the list before its totals are computed below, the
                // reverse of the 2.00 and 3.10 overloads.
                notaFiscalDeSaida.Itens.Add(itemParaGravar);

                itemParaGravar.CalculaValorAcrescimosEDescontos();
                itemParaGravar.CalculaValorLiquido();
            }

            return notaFiscalDeSaida;
        }

        /// <summary>
        /// Builds an outbound note from a scale weighing instead of an XML document. pesagem and
        /// itemDeEstoque.Grupo are dereferenced with no null check. inscricaoEstadual and
        /// anoAgricola may be null, and then their fields stay null. serie is copied as given. No
        /// note number, access key, natureza or installments are set here.
        /// </summary>
        public NotaFiscalDeSaidaDTO Cria(PesagemDTO pesagem, EmpresaDTO empresa, string serie, InscricaoEstadualDTO inscricaoEstadual, AnoAgricolaDTO anoAgricola, ItemDeEstoqueDTO itemDeEstoque, Constants.VO.TipoDeNotaFiscalDeSaidaVO tipo)
        {
            // The checks run in this order, so a weighing with several problems reports only the
            // first: missing company, missing product id, missing product record, wrong movement
            // type, cancelled, unfinished, already linked.
            if (empresa == null) { throw new Exception("Cadastro da empresa não encontrado!"); }
            if (!pesagem.IdItemDeEstoque.HasValue) { throw new Exception("Produto não informado!"); }
            if (itemDeEstoque == null) { throw new Exception("Cadastro do produto não encontrado!"); }
            // The movement type must equal 'Expedição' exactly, with the same case and accent,
            // because string == compares ordinally.
            if (pesagem.TipoDeMovimentacao != "Expedição") { throw new Exception("Operação não permitida para este tipo de movimentação!"); }
            if (pesagem.DataEHoraDoCancelamento.HasValue) { throw new Exception("Operação não permitida para pesagem cancelada!"); }
            // Entry and exit times must both be set. The exit time then supplies the note's dates
            // and DataEHoraDaPesagem.
            if (!pesagem.DataEHoraDaEntrada.HasValue || !pesagem.DataEHoraDaSaida.HasValue) { throw new Exception("PesagemDTO ainda não finalizada!"); }
            // Any non-null IdVinculo blocks the weighing, whatever its value.
            if (pesagem.IdVinculo != null) { throw new Exception("PesagemDTO já vinculada a outro documento!"); }

            // Issue and exit dates are both the calendar day of the weighing's exit, while
            // DataEHoraDaPesagem keeps the full exit date-time. TipoDeNotaFiscal is always Saida
            // here. Of the four overloads, only this one sets NotasReferenciadas, to a new empty
            // list.
            NotaFiscalDeSaidaDTO notaFiscalDeSaida = new NotaFiscalDeSaidaDTO
            {
                Tipo = tipo,
                TipoDeNotaFiscal = Constants.VO.TipoDeNotaFiscalVO.Saida.Id,

                DataDeEmissao = pesagem.DataEHoraDaSaida.Value.Date,
                DataDeSaida = pesagem.DataEHoraDaSaida.Value.Date,

                IdEmpresa = empresa.Id,
                NomeDaEmpresa = empresa.Nome,

                SerieNotaFiscal = serie,

                IdInscricaoEstadual = inscricaoEstadual?.Id,
                NumeroDaInscricaoEstadual = inscricaoEstadual?.Numero,
                DescricaoDaInscricaoEstadual = inscricaoEstadual?.Descricao,

                IdAnoAgricola = anoAgricola?.Id,
                NomeDoAnoAgricola = anoAgricola?.AnoFormatado,

                IdPesagem = pesagem.Id,
                PrefixoDaBalanca = pesagem.PrefixoDaBalanca,
                NumeroDoTicketDePesagem = pesagem.NumeroDoTicket,
                DataEHoraDaPesagem = pesagem.DataEHoraDaSaida.Value,
                PrimeiraPlacaDoVeiculo = pesagem.PrimeiraPlaca,

                NotasReferenciadas = new List<NotaFiscalDeSaidaDTO.NotaReferenciada>()
            };

            // The single item combines the weighing and the stock record. The quantity is the
            // weighing's net weight, the stock account comes from the stock item's group, and the
            // storage unit comes from itemDeEstoque.IdUnidade. PesoLiquido is read with .Value and
            // is not among the guards above, so a weighing without it throws
            // InvalidOperationException here.
            NotaFiscalDeSaidaDTO.Item itemParaGravar = new NotaFiscalDeSaidaDTO.Item
            {
                AbreviaturaDaUnidadeDeMedida = pesagem.AbreviaturaDaUnidadeDeMedida,
                Especificacoes = pesagem.NomeDoItemDeEstoque,
                IdContaDeEstoque = itemDeEstoque.Grupo.IdContaContabil,
                IdCultura = itemDeEstoque.IdCultura,
                IdItem = pesagem.IdItemDeEstoque,
                IdUnidadeDeMedida = pesagem.IdUnidadeDeMedida,
                IdUnidadeDeMedidaParaArmazenagem = itemDeEstoque.IdUnidade,
                NomeDoItemDeEstoque = pesagem.NomeDoItemDeEstoque,
                Quantidade = pesagem.PesoLiquido.Value,
            };
            // Calcula runs once the initializer has set the quantity and ids. No price or tax
            // field is assigned beforehand.
            itemParaGravar.Calcula();
            notaFiscalDeSaida.Itens.Add(itemParaGravar);

            // One volume mirrors the weighing. The gross weight is the exit weight, both the net
            // weight and the quantity take the net weight, and the species is the unit
            // abbreviation.
            NotaFiscalDeSaidaDTO.Volume volumeParaGravar = new NotaFiscalDeSaidaDTO.Volume
            {
                Especie = pesagem.AbreviaturaDaUnidadeDeMedida,
                PesoBruto = pesagem.PesoNaSaida,
                PesoLiquido = pesagem.PesoLiquido,
                Quantidade = pesagem.PesoLiquido
            };
            notaFiscalDeSaida.Volumes.Add(volumeParaGravar);

            // The note returned has the one item and one volume added above and no installments
            // added by this overload.
            return notaFiscalDeSaida;
        }
    }
}

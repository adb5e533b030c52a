/*
 * Builds an NF-e 4.00 object graph in memory for two items, then hands it to
 * NotaFiscalDeCompraFactory.Cria together with the company, the supplier record and a list of crop
 * years, and prints the purchase note that comes back. The first item carries freight, taxed ICMS,
 * IPI, and PIS and COFINS by rate. The second carries a discount and only tax situation codes,
 * with no tax values. The totals block holds only withheld taxes, and the single installment
 * equals goods plus freight and IPI, less the discount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DataTransfer.DTO;
using Domain.factory;
using nfe400;

// Imports a parsed NF-e 4.00 of two items as a purchase note and prints it.
// The program runs in Brazil: the NF-e factories read decimal text under pt-BR.
CultureInfo.CurrentCulture = new CultureInfo("pt-BR");

// Every amount is text with a dot as decimal separator, as NF-e XML writes it, so reading it
// correctly depends on the parser's culture and not on the pt-BR culture set above.
var nfe = new TNFeInfNFe
{
    Id = "NFe35260311222333000181550010000012341000012345",
    ide = new TNFeInfNFeIde { natOp = "Venda de mercadoria", serie = "1", nNF = "1234", mod = TMod.Item55, tpNF = TNFeInfNFeIdeTpNF.Item0, tpAmb = TNFeInfNFeIdeTpAmb.Item1, dhEmi = "2026-03-15T10:00:00-03:00" },
    emit = new TNFeInfNFeEmit { Item = "11222333000181", xNome = "Agro Insumos SA", IE = "123456789", enderEmit = new TEnderEmi { UF = TUfEmi.SP } },
    dest = new TNFeInfNFeDest { Item = "44555666000199", xNome = "Fazenda Boa Vista", IE = "987654321", enderDest = new TEndereco { UF = TUf.MT } },
    det = new[]
    {
        new TNFeInfNFeDet
        {
            // Item A is 10 × 100 = 1000 in goods, plus 30 of freight. With the 50 of IPI below and
            // item B's 500 less its 25 discount, the installment in cobr comes to 1000 + 30 + 50 +
            // 500 − 25 = 1555.
            prod = new TNFeInfNFeDetProd { cProd = "A", xProd = "ADUBO NPK 04-14-08", uCom = "SC", qCom = "10.0000", vUnCom = "100.0000", vProd = "1000.00", vFrete = "30.00", CFOP = "5101" },
            imposto = new TNFeInfNFeDetImposto
            {
                Items = new object[]
                {
                    new TNFeInfNFeDetImpostoICMS { Item = new TNFeInfNFeDetImpostoICMSICMS00 { vBC = "1000.00", pICMS = "12.00", vICMS = "120.00" } },
                    new TIpi { Item = new TIpiIPITrib { vIPI = "50.00" } }
                },
                PIS = new TNFeInfNFeDetImpostoPIS { Item = new TNFeInfNFeDetImpostoPISPISAliq { CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item01, vBC = "1000.00", pPIS = "1.65", vPIS = "16.50" } },
                COFINS = new TNFeInfNFeDetImpostoCOFINS { Item = new TNFeInfNFeDetImpostoCOFINSCOFINSAliq { CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item01, vBC = "1000.00", pCOFINS = "7.60", vCOFINS = "76.00" } }
            }
        },
        new TNFeInfNFeDet
        {
            prod = new TNFeInfNFeDetProd { cProd = "B", xProd = "SEMENTE DE SOJA", uCom = "KG", qCom = "40.0000", vUnCom = "12.5000", vProd = "500.00", vDesc = "25.00", CFOP = "5102" },
            imposto = new TNFeInfNFeDetImposto
            {
                Items = new object[] { new TNFeInfNFeDetImpostoICMS { Item = new TNFeInfNFeDetImpostoICMSICMS40 { CST = TNFeInfNFeDetImpostoICMSICMS40CST.Item41 } } },
                PIS = new TNFeInfNFeDetImpostoPIS { Item = new TNFeInfNFeDetImpostoPISPISNT { CST = TNFeInfNFeDetImpostoPISPISNTCST.Item06 } },
                COFINS = new TNFeInfNFeDetImpostoCOFINS { Item = new TNFeInfNFeDetImpostoCOFINSCOFINSNT { CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item06 } }
            }
        }
    },
    total = new TNFeInfNFeTotal { retTrib = new TNFeInfNFeTotalRetTrib { vIRRF = "15.00", vRetPIS = "6.50", vRetCOFINS = "30.00", vRetCSLL = "10.00" } },
    transp = new TNFeInfNFeTransp { modFrete = TNFeInfNFeTranspModFrete.Item0 },
    cobr = new TNFeInfNFeCobr { dup = new[] { new TNFeInfNFeCobrDup { nDup = "001", dVenc = "2026-04-15", vDup = "1555.00" } } }
};

// Company and supplier go in as records that are already built; the supplier's CpfCnpj and IE
// carry the same digits as the emit block.
var empresa = new EmpresaDTO { Id = 1, Nome = "Fazenda Boa Vista" };
var fornecedor = new ClienteFornecedorDTO { Id = 14, Nome = "Agro Insumos SA", CpfCnpj = "11222333000181", InscricaoEstadual = "123456789" };
// One crop year whose start and end dates enclose the emission time given in dhEmi.
var anos = new List<AnoAgricolaDTO> { new AnoAgricolaDTO { Id = 2, AnoFormatado = "2025/2026", DataInicial = new DateTime(2025, 7, 1), DataFinal = new DateTime(2026, 6, 30) } };

// Everything printed below is read from the note that Cria returns; the NF-e object is not printed
// directly.
NotaFiscalDeCompraDTO nota = new NotaFiscalDeCompraFactory().Cria(nfe, empresa, fornecedor, anos, null);

Console.WriteLine($"Nota {nota.NumeroNotaFiscal} série {nota.SerieNotaFiscal} modelo {nota.CodigoDocumentoFiscalIcms} ({nota.TipoDeOperacao}) de {nota.NomeDoFornecedor}");
// Under pt-BR, the d format prints the day before the month.
Console.WriteLine($"Emissão {nota.DataDeEmissao:d}, vencimento {nota.DataDeVencimento:d}, ano agrícola {nota.NomeDoAnoAgricola}, chave {nota.ChaveDeAcesso}");
foreach (var item in nota.Itens)
{
    // Under pt-BR, N2 prints 1000 as 1.000,00 and N4 prints 12.5 as 12,5000.
    Console.WriteLine($"  {item.Especificacoes}: {item.Quantidade:N2} {item.AbreviaturaDaUnidade} x {item.ValorUnitario:N4} = {item.Valor:N2}, líquido {item.ValorLiquido:N2}");
    Console.WriteLine($"    ICMS CST {item.CstIcmsOrigem} {item.ValorIcms:N2}, IPI {item.ValorIpi:N2}, PIS CST {item.CstPis} {item.ValorPis:N2}, COFINS CST {item.CstCofins} {item.ValorCofins:N2}");
}
// Lists the withholdings as the returned note holds them; the NF-e above gives 15 IRRF, 6.50 PIS,
// 30 COFINS and 10 CSLL, 61.50 in all.
foreach (var retencao in nota.Retencoes.Itens)
    Console.WriteLine($"  Retenção {retencao.Nome}: {retencao.Valor:N2}");

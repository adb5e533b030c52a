/*
 * Builds an NF-e object graph in the schema classes of version "200", "310" or "400" by
 * reflection, looking each class up by name. Nota assembles the header, parties, items, totals,
 * transport, billing and extra data from small pieces. ItemA, ItemB and ItemC supply up to three
 * items with different ICMS, IPI, PIS and COFINS groups. Novo creates one schema object and sets
 * its fields through Define, which uses Converte to turn enum names and plain arrays into the
 * property's own types. Cfop and ClasseIpi cover the points where the versions differ in a field's
 * type or a class's name.
 */
using System;
using System.Linq;
using System.Reflection;
using Domain.factory;

namespace Domain.Tests
{
    /// <summary>
    /// One NF-e built in the schema classes of version "200", "310" or "400", filled as the ERP's
    /// XML parser fills them. The classes share their names across versions where the schema does,
    /// so one description serves the three; enum fields take the name of their value.
    /// </summary>
    internal static class NFeDeTeste
    {
        /// <summary>
        /// The access key that the note's Id carries after the "NFe" prefix; the import tests
        /// expect it back unchanged as ChaveDeAcesso.
        /// </summary>
        internal const string Chave = "35260311222333000181550010000012341000012345";

        /// <summary>
        /// The schema classes are looked up in the assembly that holds NotaFiscalDeCompraFactory,
        /// so Novo can resolve names such as "nfe400.TNFeInfNFe".
        /// </summary>
        private static readonly Assembly Dominio = typeof(NotaFiscalDeCompraFactory).Assembly;

        /// <summary>
        /// A note of up to three items (A: ICMS 00 with IPI and PIS/COFINS Aliq; B: ICMS 10 with
        /// PIS/COFINS Outr; C: ICMS 60 with PIS/COFINS NT), a retTrib block, a volume and the given
        /// number of installments, issued on 2026-03-15.
        /// </summary>
        internal static object Nota(string versao, int itens, int duplicatas, bool entrada = false)
        {
            // With entrada true the note type is "Item0", otherwise "Item1"; the import tests read
            // the first as ENTRADA and the second as SAÍDA.
            var ide = Novo(versao, "TNFeInfNFeIde", ("natOp", "Venda de Produção"), ("serie", "1"), ("nNF", "1234"), ("tpNF", entrada ? "Item0" : "Item1"), ("tpAmb", "Item1"));
            // Version 200 has date-only issue and exit fields; the later versions use date-time
            // fields with an offset and also carry a document model field.
            if (versao == "200")
            {
                Define(ide, "dEmi", "2026-03-15");
                Define(ide, "dSaiEnt", "2026-03-16");
            }
            else
            {
                Define(ide, "mod", "Item55");
                Define(ide, "dhEmi", "2026-03-15T10:00:00-03:00");
                Define(ide, "dhSaiEnt", "2026-03-16T08:00:00-03:00");
            }
            // Take(itens) keeps the first items in A, B, C order, so itens = 2 gives A and B; all
            // three are built first in any case.
            var det = new[] { ItemA(versao), ItemB(versao), ItemC(versao) }.Take(itens).ToArray();
            // Installment n gets number "00" + n, a due date of the 15th of month 3 + n and a
            // value of 500 + 100n; for example, n = 1 gives "001", 2026-04-15 and "600.00", and n
            // = 2 gives "002", 2026-05-15 and "700.00".
            var dup = Enumerable.Range(1, duplicatas).Select(n => Novo(versao, "TNFeInfNFeCobrDup", ("nDup", "00" + n), ("dVenc", "2026-0" + (3 + n) + "-15"), ("vDup", (500 + 100 * n) + ".00"))).ToArray();

            return Novo(versao, "TNFeInfNFe",
                ("Id", "NFe" + Chave),
                ("ide", ide),
                ("emit", Novo(versao, "TNFeInfNFeEmit", ("Item", "11222333000181"), ("xNome", "Agro Insumos SA"), ("IE", "123456789"), ("enderEmit", Novo(versao, "TEnderEmi", ("UF", "SP"))))),
                ("dest", Novo(versao, "TNFeInfNFeDest", ("Item", "44555666000199"), ("xNome", "Fazenda Boa Vista"), ("IE", "987654321"), ("enderDest", Novo(versao, "TEndereco", ("UF", "MT"))))),
                ("det", det),
                ("total", Novo(versao, "TNFeInfNFeTotal", ("retTrib", Novo(versao, "TNFeInfNFeTotalRetTrib", ("vIRRF", "15.00"), ("vRetPIS", "6.50"), ("vRetCOFINS", "30.00"), ("vRetCSLL", "10.00"), ("vRetPrev", "11.00"))))),
                ("transp", Novo(versao, "TNFeInfNFeTransp", ("modFrete", "Item1"), ("vol", new[] { Novo(versao, "TNFeInfNFeTranspVol", ("qVol", "3"), ("esp", "SACOS"), ("pesoB", "151.50"), ("pesoL", "150.00")) }))),
                ("cobr", Novo(versao, "TNFeInfNFeCobr", ("dup", dup))),
                ("infAdic", Novo(versao, "TNFeInfNFeInfAdic", ("infCpl", "Pedido 88"))));
        }

        private static object Cfop(string versao, string codigo)
        {
            // Version 400 takes the CFOP code as plain text; the earlier versions get the name
            // "Item" followed by the code, the form used for enum fields.
            return versao == "400" ? codigo : "Item" + codigo;
        }

        private static object Ipi(string versao, object grupo)
        {
            // The IPI group goes into the wrapper's Item field, with the wrapper class named per
            // version by ClasseIpi.
            return Novo(versao, ClasseIpi(versao, ""), ("Item", grupo));
        }

        private static string ClasseIpi(string versao, string grupo)
        {
            // Version 200 nests the IPI classes under the item tax class name, while 310 and 400
            // use the shared name "TIpi"; the group suffix, such as "IPITrib" or "IPINT", picks
            // the subclass.
            return (versao == "200" ? "TNFeInfNFeDetImpostoIPI" : "TIpi") + grupo;
        }

        /// <summary>10 x 100.00, freight 30.00, discount 20.00: net 1060.00.</summary>
        private static object ItemA(string versao)
        {
            return Novo(versao, "TNFeInfNFeDet",
                ("prod", Novo(versao, "TNFeInfNFeDetProd", ("cProd", "A"), ("xProd", "ADUBO NPK"), ("uCom", " sc "), ("qCom", "10.0000"), ("vUnCom", "100.0000"), ("vProd", "1000.00"), ("vFrete", "30.00"), ("vDesc", "20.00"), ("CFOP", Cfop(versao, "5101")), ("NCM", "31052000"), ("cEAN", "7890000000017"))),
                ("imposto", Novo(versao, "TNFeInfNFeDetImposto",
                    ("Items", new object[]
                    {
                        Novo(versao, "TNFeInfNFeDetImpostoICMS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoICMSICMS00", ("vBC", "1000.00"), ("pICMS", "12.00"), ("vICMS", "120.00")))),
                        Ipi(versao, Novo(versao, ClasseIpi(versao, "IPITrib"), ("vIPI", "50.00")))
                    }),
                    ("PIS", Novo(versao, "TNFeInfNFeDetImpostoPIS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoPISPISAliq", ("CST", "Item01"), ("vBC", "1000.00"), ("pPIS", "1.65"), ("vPIS", "16.50"))))),
                    ("COFINS", Novo(versao, "TNFeInfNFeDetImpostoCOFINS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoCOFINSCOFINSAliq", ("CST", "Item01"), ("vBC", "1000.00"), ("pCOFINS", "7.60"), ("vCOFINS", "76.00"))))))));
        }

        /// <summary>4 x 50.00, ICMS ST 18.00, insurance 5.00, other 2.50: net 225.50.</summary>
        private static object ItemB(string versao)
        {
            return Novo(versao, "TNFeInfNFeDet",
                ("prod", Novo(versao, "TNFeInfNFeDetProd", ("cProd", "B"), ("xProd", "SEMENTE DE SOJA"), ("uCom", "KG"), ("qCom", "4.0000"), ("vUnCom", "50.0000"), ("vProd", "200.00"), ("vSeg", "5.00"), ("vOutro", "2.50"), ("CFOP", Cfop(versao, "5102")))),
                ("imposto", Novo(versao, "TNFeInfNFeDetImposto",
                    ("Items", new object[]
                    {
                        Novo(versao, "TNFeInfNFeDetImpostoICMS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoICMSICMS10", ("vICMS", "36.00"), ("vBCST", "300.00"), ("pICMSST", "18.00"), ("vICMSST", "18.00")))),
                        Ipi(versao, Novo(versao, ClasseIpi(versao, "IPINT")))
                    }),
                    ("PIS", Novo(versao, "TNFeInfNFeDetImpostoPIS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoPISPISOutr", ("CST", "Item99"), ("ItemsElementName", new object[] { "vBC", "pPIS" }), ("Items", new[] { "200.00", "0.65" }), ("vPIS", "1.30"))))),
                    ("COFINS", Novo(versao, "TNFeInfNFeDetImpostoCOFINS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoCOFINSCOFINSOutr", ("CST", "Item99"), ("ItemsElementName", new object[] { "vBC", "pCOFINS" }), ("Items", new[] { "200.00", "3.00" }), ("vCOFINS", "6.00"))))))));
        }

        /// <summary>2 x 7.50, no tax: net 15.00.</summary>
        private static object ItemC(string versao)
        {
            return Novo(versao, "TNFeInfNFeDet",
                ("prod", Novo(versao, "TNFeInfNFeDetProd", ("cProd", "C"), ("xProd", "HERBICIDA"), ("uCom", "L"), ("qCom", "2.0000"), ("vUnCom", "7.5000"), ("vProd", "15.00"), ("CFOP", Cfop(versao, "5405")))),
                ("imposto", Novo(versao, "TNFeInfNFeDetImposto",
                    ("Items", new object[] { Novo(versao, "TNFeInfNFeDetImpostoICMS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoICMSICMS60"))) }),
                    ("PIS", Novo(versao, "TNFeInfNFeDetImpostoPIS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoPISPISNT", ("CST", "Item04"))))),
                    ("COFINS", Novo(versao, "TNFeInfNFeDetImpostoCOFINS", ("Item", Novo(versao, "TNFeInfNFeDetImpostoCOFINSCOFINSNT", ("CST", "Item04"))))))));
        }

        private static object Novo(string versao, string classe, params (string Campo, object Valor)[] campos)
        {
            // The two-argument Assembly.GetType with true throws when the class is missing, so a
            // misspelled class name fails here and not later on a null.
            var objeto = Activator.CreateInstance(Dominio.GetType("nfe" + versao + "." + classe, true));
            // Fields are set in the order given, and each value goes through Define and Converte.
            foreach (var (campo, valor) in campos)
                Define(objeto, campo, valor);
            return objeto;
        }

        /// <summary>
        /// Sets a field of a schema object: an enum field from its value's name, a typed array from
        /// an array of its elements.
        /// </summary>
        internal static void Define(object objeto, string campo, object valor)
        {
            // The lookup is by exact public property name, so the field names must match the
            // schema classes' own spelling.
            var propriedade = objeto.GetType().GetProperty(campo);
            propriedade.SetValue(objeto, Converte(propriedade.PropertyType, valor));
        }

        private static object Converte(Type tipo, object valor)
        {
            // A string given for an enum field is parsed as the name of an enum member, as in
            // "Item1".
            if (tipo.IsEnum && valor is string nome)
                return Enum.Parse(tipo, nome);
            // Arrays for properties of type object[] are stored as they are, because their
            // elements are already of the right kind; any other array type is rebuilt with the
            // property's element type.
            if (tipo.IsArray && tipo != typeof(object[]) && valor is object[] itens)
            {
                var lista = Array.CreateInstance(tipo.GetElementType(), itens.Length);
                for (var i = 0; i < itens.Length; i++)
                    lista.SetValue(Converte(tipo.GetElementType(), itens[i]), i);
                return lista;
            }
            return valor;
        }
    }
}

// NF-e schema 3.10 (leiauteNFe_v3.10.xsd): the classes of the schema's class generator, with only
// the members that the factories read. The ERP parses the XML into these and hands them in.
namespace nfe310
{
    /// <summary>
    /// Every child group stays null until the parser assigns it; cobr and infAdic are optional in
    /// the schema, so read them behind null checks.
    /// </summary>
    public class TNFeInfNFe
    {
        public TNFeInfNFeIde ide { get; set; }
        public TNFeInfNFeEmit emit { get; set; }
        public TNFeInfNFeDest dest { get; set; }
        public TNFeInfNFeDet[] det { get; set; }
        public TNFeInfNFeTotal total { get; set; }
        public TNFeInfNFeTransp transp { get; set; }
        public TNFeInfNFeCobr cobr { get; set; }
        public TNFeInfNFeInfAdic infAdic { get; set; }
        /// <summary>
        /// The infNFe Id attribute is the letters NFe followed by the 44-digit access key, so
        /// Id.Substring(3) yields the key alone.
        /// </summary>
        public string Id { get; set; }
    }

    public class TNFeInfNFeIde
    {
        public string natOp { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
        public TNFeInfNFeIdeMod mod { get; set; }
        /// <summary>
        /// Date and time with a UTC offset, in yyyy-MM-ddTHH:mm:sszzz form;
        /// DateTimeOffset.ParseExact keeps the offset, while DateTime.Parse shifts the value into
        /// the machine's local time.
        /// </summary>
        public string dhEmi { get; set; }
        public string dhSaiEnt { get; set; }
        public TNFeInfNFeIdeTpNF tpNF { get; set; }
        public TAmb tpAmb { get; set; }
    }

    /// <summary>
    /// By position Item55 is 0 and Item65 is 1, so read the model from the member, not from its int
    /// value.
    /// </summary>
    public enum TNFeInfNFeIdeMod { Item55, Item65 }

    public enum TNFeInfNFeIdeTpNF { Item0, Item1 }

    /// <summary>
    /// Position and code differ here too: (int)TAmb.Item1 is 0 and (int)TAmb.Item2 is 1, so compare
    /// with the members instead of casting.
    /// </summary>
    public enum TAmb { Item1, Item2 }

    /// <summary>
    /// The Item string alone doesn't say whether it holds a CNPJ or a CPF; its digit count does, 14
    /// for a CNPJ and 11 for a CPF.
    /// </summary>
    public class TNFeInfNFeEmit
    {
        /// <summary>CNPJ or CPF.</summary>
        public string Item { get; set; }
        public string xNome { get; set; }
        public TEnderEmi enderEmit { get; set; }
        public string IE { get; set; }
    }

    public class TEnderEmi
    {
        public TUfEmi UF { get; set; }
    }

    public class TNFeInfNFeDest
    {
        /// <summary>CNPJ or CPF.</summary>
        public string Item { get; set; }
        public string xNome { get; set; }
        public TEndereco enderDest { get; set; }
        public string IE { get; set; }
    }

    public class TEndereco
    {
        public TUf UF { get; set; }
    }

    public enum TUfEmi { AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO }

    /// <summary>
    /// Has the same 27 members in the same order as TUfEmi, then EX at position 27 for an address
    /// abroad; Enum.TryParse&lt;TUfEmi&gt;(uf.ToString(), out var e) converts a recipient UF and
    /// fails only for EX.
    /// </summary>
    public enum TUf { AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO, EX }

    public class TNFeInfNFeDet
    {
        public TNFeInfNFeDetProd prod { get; set; }
        public TNFeInfNFeDetImposto imposto { get; set; }
    }

    /// <summary>
    /// Amounts and quantities are dot-decimal text such as "1234.56"; parse them with
    /// CultureInfo.InvariantCulture, because under pt-BR the dot is a group separator and
    /// decimal.Parse returns 123456.
    /// </summary>
    public class TNFeInfNFeDetProd
    {
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public string EXTIPI { get; set; }
        /// <summary>
        /// Only the 17 codes of TNFeInfNFeDetProdCFOP can be held; (int)Item5101 is 8, its
        /// position, while Item5101.ToString().Substring(4) gives "5101".
        /// </summary>
        public TNFeInfNFeDetProdCFOP CFOP { get; set; }
        public string uCom { get; set; }
        public string qCom { get; set; }
        public string vUnCom { get; set; }
        public string vProd { get; set; }
        /// <summary>
        /// vFrete, vSeg, vDesc and vOutro are optional and null when absent, and
        /// decimal.Parse(null) throws ArgumentNullException, so treat null as zero.
        /// </summary>
        public string vFrete { get; set; }
        public string vSeg { get; set; }
        public string vDesc { get; set; }
        public string vOutro { get; set; }
    }

    /// <summary>The common CFOPs of goods purchases and sales.</summary>
    public enum TNFeInfNFeDetProdCFOP { Item1101, Item1102, Item1401, Item1403, Item2101, Item2102, Item2401, Item2403, Item5101, Item5102, Item5401, Item5403, Item5405, Item6101, Item6102, Item6401, Item6403 }

    /// <summary>
    /// Items mixes group types in one array; OfType&lt;TNFeInfNFeDetImpostoICMS&gt;() and
    /// OfType&lt;TIpi&gt;() pick each group out, and either can come back empty.
    /// </summary>
    public class TNFeInfNFeDetImposto
    {
        /// <summary>ICMS and IPI groups (and ISSQN, which the factories skip).</summary>
        public object[] Items { get; set; }
        public TNFeInfNFeDetImpostoPIS PIS { get; set; }
        public TNFeInfNFeDetImpostoPISST PISST { get; set; }
        public TNFeInfNFeDetImpostoCOFINS COFINS { get; set; }
        public TNFeInfNFeDetImpostoCOFINSST COFINSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMS
    {
        /// <summary>
        /// Holds one of the ICMS situation classes below; switch on its runtime type to learn which
        /// amounts exist, since several of those classes declare no members and give no amount to
        /// read.
        /// </summary>
        public object Item { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS00
    {
        /// <summary>
        /// vICMS is vBC × pICMS / 100, e.g. a base of "1000.00" at "18.00" gives "180.00".
        /// </summary>
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS10
    {
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS20
    {
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS30
    {
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS40
    {
        public TNFeInfNFeDetImpostoICMSICMS40CST CST { get; set; }
    }

    /// <summary>
    /// By position Item40 is 0, Item41 is 1 and Item50 is 2, so the int value is not the code.
    /// </summary>
    public enum TNFeInfNFeDetImpostoICMSICMS40CST { Item40, Item41, Item50 }

    public class TNFeInfNFeDetImpostoICMSICMS51 { }

    public class TNFeInfNFeDetImpostoICMSICMS60 { }

    /// <summary>
    /// Here the own operation gives only its amount vICMS, while substitution has base, rate and
    /// amount.
    /// </summary>
    public class TNFeInfNFeDetImpostoICMSICMS70
    {
        public string vICMS { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMS90
    {
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMSPart
    {
        public string vICMS { get; set; }
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMSST { }

    public class TNFeInfNFeDetImpostoICMSICMSSN101 { }

    public class TNFeInfNFeDetImpostoICMSICMSSN102 { }

    /// <summary>
    /// Of the SN groups, SN201 and SN202 expose only vICMSST, SN900 exposes both amounts, and
    /// SN101, SN102 and SN500 expose none.
    /// </summary>
    public class TNFeInfNFeDetImpostoICMSICMSSN201
    {
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMSSN202
    {
        public string vICMSST { get; set; }
    }

    public class TNFeInfNFeDetImpostoICMSICMSSN500 { }

    public class TNFeInfNFeDetImpostoICMSICMSSN900
    {
        public string vICMS { get; set; }
        public string vICMSST { get; set; }
    }

    public class TIpi
    {
        /// <summary>
        /// Holds either TIpiIPITrib, which carries vIPI, or TIpiIPINT, which has no members, so an
        /// item in the IPINT case yields no IPI value.
        /// </summary>
        public object Item { get; set; }
    }

    public class TIpiIPITrib
    {
        public string vIPI { get; set; }
    }

    public class TIpiIPINT { }

    public class TNFeInfNFeDetImpostoPIS
    {
        /// <summary>
        /// Holds one of PISAliq, PISQtde, PISNT or PISOutr; PISNT is the only one without a vPIS.
        /// </summary>
        public object Item { get; set; }
    }

    public class TNFeInfNFeDetImpostoPISPISAliq
    {
        public TNFeInfNFeDetImpostoPISPISAliqCST CST { get; set; }
        public string vBC { get; set; }
        public string pPIS { get; set; }
        public string vPIS { get; set; }
    }

    public enum TNFeInfNFeDetImpostoPISPISAliqCST { Item01, Item02 }

    public class TNFeInfNFeDetImpostoPISPISQtde
    {
        public TNFeInfNFeDetImpostoPISPISQtdeCST CST { get; set; }
        /// <summary>
        /// Quantity-based: vPIS is qBCProd × vAliqProd, e.g. 200 units at 0.10 give 20.00.
        /// </summary>
        public string qBCProd { get; set; }
        public string vAliqProd { get; set; }
        public string vPIS { get; set; }
    }

    public enum TNFeInfNFeDetImpostoPISPISQtdeCST { Item03 }

    public class TNFeInfNFeDetImpostoPISPISNT
    {
        public TNFeInfNFeDetImpostoPISPISNTCST CST { get; set; }
    }

    public enum TNFeInfNFeDetImpostoPISPISNTCST { Item04, Item05, Item06, Item07, Item08, Item09 }

    public class TNFeInfNFeDetImpostoPISPISOutr
    {
        public TNFeInfNFeDetImpostoPISPISOutrCST CST { get; set; }
        /// <summary>Values of the base and rate elements named in ItemsElementName.</summary>
        public string[] Items { get; set; }
        /// <summary>
        /// Parallel to Items by index: Array.IndexOf(ItemsElementName, ItemsChoiceType1.vBC) gives
        /// the slot whose text is the base, or -1 when that element is absent.
        /// </summary>
        public ItemsChoiceType1[] ItemsElementName { get; set; }
        public string vPIS { get; set; }
    }

    /// <summary>
    /// Has 24 members in order, so (int)Item50 is 1 and (int)Item99 is 23.
    /// </summary>
    public enum TNFeInfNFeDetImpostoPISPISOutrCST { Item49, Item50, Item51, Item52, Item53, Item54, Item55, Item56, Item60, Item61, Item62, Item63, Item64, Item65, Item66, Item67, Item70, Item71, Item72, Item73, Item74, Item75, Item98, Item99 }

    public enum ItemsChoiceType1 { pPIS, qBCProd, vAliqProd, vBC }

    public class TNFeInfNFeDetImpostoPISST
    {
        public string[] Items { get; set; }
        public ItemsChoiceType2[] ItemsElementName { get; set; }
        public string vPIS { get; set; }
    }

    public enum ItemsChoiceType2 { pPIS, qBCProd, vAliqProd, vBC }

    public class TNFeInfNFeDetImpostoCOFINS
    {
        public object Item { get; set; }
    }

    public class TNFeInfNFeDetImpostoCOFINSCOFINSAliq
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST CST { get; set; }
        public string vBC { get; set; }
        public string pCOFINS { get; set; }
        /// <summary>
        /// vCOFINS is vBC × pCOFINS / 100, e.g. "1000.00" at "7.60" gives 76.00.
        /// </summary>
        public string vCOFINS { get; set; }
    }

    public enum TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST { Item01, Item02 }

    public class TNFeInfNFeDetImpostoCOFINSCOFINSQtde
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSQtdeCST CST { get; set; }
        public string qBCProd { get; set; }
        public string vAliqProd { get; set; }
        public string vCOFINS { get; set; }
    }

    public enum TNFeInfNFeDetImpostoCOFINSCOFINSQtdeCST { Item03 }

    public class TNFeInfNFeDetImpostoCOFINSCOFINSNT
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSNTCST CST { get; set; }
    }

    public enum TNFeInfNFeDetImpostoCOFINSCOFINSNTCST { Item04, Item05, Item06, Item07, Item08, Item09 }

    public class TNFeInfNFeDetImpostoCOFINSCOFINSOutr
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST CST { get; set; }
        /// <summary>Values of the base and rate elements named in ItemsElementName.</summary>
        public string[] Items { get; set; }
        public ItemsChoiceType3[] ItemsElementName { get; set; }
        public string vCOFINS { get; set; }
    }

    public enum TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST { Item49, Item50, Item51, Item52, Item53, Item54, Item55, Item56, Item60, Item61, Item62, Item63, Item64, Item65, Item66, Item67, Item70, Item71, Item72, Item73, Item74, Item75, Item98, Item99 }

    public enum ItemsChoiceType3 { pCOFINS, qBCProd, vAliqProd, vBC }

    public class TNFeInfNFeDetImpostoCOFINSST
    {
        public string[] Items { get; set; }
        public ItemsChoiceType4[] ItemsElementName { get; set; }
        public string vCOFINS { get; set; }
    }

    public enum ItemsChoiceType4 { pCOFINS, qBCProd, vAliqProd, vBC }

    public class TNFeInfNFeTotal
    {
        /// <summary>
        /// Optional, so total.retTrib is null on invoices with no withholding group.
        /// </summary>
        public TNFeInfNFeTotalRetTrib retTrib { get; set; }
    }

    public class TNFeInfNFeTotalRetTrib
    {
        /// <summary>
        /// Each withheld amount is optional text; a sum such as vRetPIS + vRetCOFINS + vRetCSLL
        /// must count null as zero, so "10.00", null and "5.00" sum to 15.00.
        /// </summary>
        public string vRetPIS { get; set; }
        public string vRetCOFINS { get; set; }
        public string vRetCSLL { get; set; }
        public string vIRRF { get; set; }
        public string vRetPrev { get; set; }
    }

    public class TNFeInfNFeTransp
    {
        public TNFeInfNFeTranspModFrete modFrete { get; set; }
        public TNFeInfNFeTranspVol[] vol { get; set; }
    }

    /// <summary>
    /// By position Item0, Item1, Item2 and Item9 are 0, 1, 2 and 3, so (int)Item9 is 3, not 9.
    /// </summary>
    public enum TNFeInfNFeTranspModFrete { Item0, Item1, Item2, Item9 }

    public class TNFeInfNFeTranspVol
    {
        public string qVol { get; set; }
        public string esp { get; set; }
        public string pesoL { get; set; }
        public string pesoB { get; set; }
    }

    public class TNFeInfNFeCobr
    {
        public TNFeInfNFeCobrDup[] dup { get; set; }
    }

    public class TNFeInfNFeCobrDup
    {
        public string nDup { get; set; }
        /// <summary>
        /// Due date in yyyy-MM-dd form; two dups with vDup "500.00" each bill 1000.00 in all.
        /// </summary>
        public string dVenc { get; set; }
        public string vDup { get; set; }
    }

    public class TNFeInfNFeInfAdic
    {
        /// <summary>
        /// Free complementary text, null when the element is absent.
        /// </summary>
        public string infCpl { get; set; }
    }
}

namespace Constants.VO
{
    /// <summary>
    /// Kind of an outgoing note, chosen by the caller and kept on the note as it is handed in.
    /// </summary>
    public class TipoDeNotaFiscalDeSaidaVO
    {
    }
}

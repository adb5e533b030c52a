namespace Infra.TypeExtension
{
    public static class MyString
    {
        /// <summary>
        /// Cuts the text to at most <paramref name="maxLength"/> characters.
        /// </summary>
        public static string LimitLength(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}

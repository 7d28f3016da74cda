namespace Velvelio.App
{
    public static class StringUtils
    {
        /// <summary>
        /// Null for a null, empty or blank text; otherwise the text trimmed.
        /// </summary>
        public static string? TrimToNull(this string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}

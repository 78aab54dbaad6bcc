namespace Mono.Csv
{
    /// <summary>
    /// What CsvFileReader does with a line that holds no characters at all.
    /// </summary>
    public enum EmptyLineBehavior
    {
        /// <summary>
        /// The line is skipped.
        /// </summary>
        Ignore,
    }
}

/*
 * Keeps the CSV delimiter and quote as the first two entries of a protected special-character
 * array, so setting either property rewrites that array next to the fixed carriage return and
 * newline.
 */
namespace Mono.Csv
{
    public abstract class CsvFileCommon
    {
        private const int DelimiterIndex = 0;
        private const int QuoteIndex = 1;

        protected char[] SpecialChars = new[] { ',', '"', '\r', '\n' };

        protected CsvFileCommon()
        {
        }

        public char Delimiter
        {
            get { return SpecialChars[DelimiterIndex]; }
            set { SpecialChars[DelimiterIndex] = value; }
        }

        public char Quote
        {
            get { return SpecialChars[QuoteIndex]; }
            set { SpecialChars[QuoteIndex] = value; }
        }
    }
}

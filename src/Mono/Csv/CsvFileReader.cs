using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mono.Csv
{
    /// <summary>
    /// Reads rows of comma separated values. A field that starts with the quote character may hold
    /// delimiters and line breaks; two quotes inside it stand for one. Lines end with \n, \r\n or \r.
    /// </summary>
    public class CsvFileReader : CsvFileCommon
    {
        private const int EndOfStream = -1;

        private readonly TextReader mReader;
        private readonly EmptyLineBehavior mEmptyLineBehavior;

        public CsvFileReader(Stream iStream, EmptyLineBehavior iEmptyLineBehavior)
        {
            mReader = new StreamReader(iStream);
            mEmptyLineBehavior = iEmptyLineBehavior;
        }

        /// <summary>
        /// Adds every remaining row of the stream to iRows.
        /// </summary>
        public void ReadAll(List<List<string>> iRows)
        {
            List<string> lRow;
            while ((lRow = ReadRow()) != null)
            {
                if (lRow.Count == 0 && mEmptyLineBehavior == EmptyLineBehavior.Ignore)
                {
                    continue;
                }
                iRows.Add(lRow);
            }
        }

        /// <summary>
        /// Returns null at the end of the stream and an empty row for an empty line. An unclosed
        /// quote runs to the end of the stream.
        /// </summary>
        private List<string> ReadRow()
        {
            int lChar = mReader.Read();
            if (lChar == EndOfStream)
            {
                return null;
            }

            List<string> lRow = new List<string>();
            if (IsLineEnd(lChar))
            {
                SkipLineFeed(lChar);
                return lRow;
            }

            StringBuilder lField = new StringBuilder();
            bool lFieldStarted = false;
            bool lInQuotes = false;
            while (true)
            {
                if (lInQuotes)
                {
                    if (lChar == EndOfStream)
                    {
                        break;
                    }
                    if (lChar == Quote)
                    {
                        if (mReader.Peek() == Quote)
                        {
                            mReader.Read();
                            lField.Append(Quote);
                        }
                        else
                        {
                            lInQuotes = false;
                        }
                    }
                    else
                    {
                        lField.Append((char)lChar);
                    }
                }
                else if (lChar == EndOfStream || IsLineEnd(lChar))
                {
                    SkipLineFeed(lChar);
                    break;
                }
                else if (lChar == Delimiter)
                {
                    lRow.Add(lField.ToString());
                    lField.Clear();
                    lFieldStarted = false;
                }
                else if (lChar == Quote && !lFieldStarted)
                {
                    lInQuotes = true;
                    lFieldStarted = true;
                }
                else
                {
                    lField.Append((char)lChar);
                    lFieldStarted = true;
                }
                lChar = mReader.Read();
            }

            lRow.Add(lField.ToString());
            return lRow;
        }

        private static bool IsLineEnd(int iChar)
        {
            return iChar == '\n' || iChar == '\r';
        }

        /// <summary>
        /// After a \r, a following \n belongs to the same line end.
        /// </summary>
        private void SkipLineFeed(int iChar)
        {
            if (iChar == '\r' && mReader.Peek() == '\n')
            {
                mReader.Read();
            }
        }
    }
}

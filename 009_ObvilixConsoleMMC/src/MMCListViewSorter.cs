using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Sorts a list view's rows by the column the user clicks, comparing the cells' texts with
    /// the comparer set for that column (text, ignoring case, for the others). Texts that a
    /// number, address or date comparer cannot read sort after those it can.
    /// </summary>
    internal class MMCListViewSorter : IResultNodeComparer
    {
        #region Comparers

        /// <summary>Text with runs of digits compared as numbers ("PC2" before "PC10").</summary>
        public static readonly IComparer<string> AlphaNumericComparer = Comparer<string>.Create(CompareAlphaNumeric);

        /// <summary>The first IPv4 address of the text, by its numeric value.</summary>
        public static readonly IComparer<string> IpAddressComparer = Comparer<string>.Create((x, y) => CompareParsed<long>(x, y, TryParseIpAddress));

        public static readonly IComparer<string> IntegerComparer = Comparer<string>.Create((x, y) => CompareParsed<long>(x, y, TryParseInteger));

        public static readonly IComparer<string> DateTimeComparer = Comparer<string>.Create((x, y) => CompareParsed<DateTime>(x, y, DateTime.TryParse));

        private static readonly IComparer<string> g_textComparer = StringComparer.CurrentCultureIgnoreCase;

        #endregion

        #region Fields

        private readonly Dictionary<int, IComparer<string>> m_comparers = new Dictionary<int, IComparer<string>>();
        private int m_column;

        #endregion

        #region Properties

        public IComparer<string> this[int column]
        {
            set { m_comparers[column] = value; }
        }

        #endregion

        #region IResultNodeComparer

        public void SetColumnIndex(int index)
        {
            m_column = index;
        }

        public int Compare(object x, object y)
        {
            IComparer<string> comparer;
            if (!m_comparers.TryGetValue(m_column, out comparer))
            {
                comparer = g_textComparer;
            }
            return comparer.Compare(CellText((ResultNode)x), CellText((ResultNode)y));
        }

        #endregion

        #region Helpers

        private string CellText(ResultNode node)
        {
            if (0 == m_column)
            {
                return node.DisplayName ?? String.Empty;
            }
            return m_column - 1 < node.SubItemDisplayNames.Count ? node.SubItemDisplayNames[m_column - 1] ?? String.Empty : String.Empty;
        }

        private delegate bool TryParse<T>(string text, out T value);

        private static int CompareParsed<T>(string x, string y, TryParse<T> parse) where T : IComparable<T>
        {
            T valueX;
            T valueY;
            bool readX = parse(x, out valueX);
            bool readY = parse(y, out valueY);
            if (readX && readY)
            {
                return valueX.CompareTo(valueY);
            }
            return readX != readY ? (readX ? -1 : 1) : g_textComparer.Compare(x, y);
        }

        private static bool TryParseInteger(string text, out long value)
        {
            return Int64.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }

        private static bool TryParseIpAddress(string text, out long value)
        {
            value = 0;
            IPAddress address;
            string[] addresses = text.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (0 == addresses.Length || !IPAddress.TryParse(addresses[0], out address) || address.GetAddressBytes().Length != 4)
            {
                return false;
            }
            foreach (byte part in address.GetAddressBytes())
            {
                value = (value << 8) | part;
            }
            return true;
        }

        private static int CompareAlphaNumeric(string x, string y)
        {
            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (Char.IsDigit(x[i]) && Char.IsDigit(y[j]))
                {
                    int startX = i;
                    int startY = j;
                    while (i < x.Length && Char.IsDigit(x[i]))
                    {
                        i++;
                    }
                    while (j < y.Length && Char.IsDigit(y[j]))
                    {
                        j++;
                    }
                    string digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    string digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    int result = digitsX.Length != digitsY.Length ? digitsX.Length.CompareTo(digitsY.Length) : String.CompareOrdinal(digitsX, digitsY);
                    if (0 != result)
                    {
                        return result;
                    }
                }
                else
                {
                    int result = g_textComparer.Compare(x[i].ToString(), y[j].ToString());
                    if (0 != result)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }

        #endregion
    }
}

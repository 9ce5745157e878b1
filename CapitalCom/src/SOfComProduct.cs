/*
 * Reads one overseas futures product line and keeps the product code, the month, the denominator
 * and the tick; the exchange and both names are dropped.
 */
using System.Globalization;

namespace CapitalCom
{
    // An overseas futures product line, fields separated by ';':
    // exchange;name;product;product name;year-month (yyyyMM);denominator;minimum tick
    public class SOfComProduct
    {
        public SOfComProduct(string line)
        {
            // A line with fewer than seven fields throws IndexOutOfRangeException, and a field
            // that is not a number throws FormatException.
            string[] fields = line.Split(';');
            ProductNo = fields[2];
            YearMonth = fields[4];
            Denominator = int.Parse(fields[5]);
            MinJump = double.Parse(fields[6], CultureInfo.InvariantCulture);
        }

        public string ProductNo { get; }
        public string YearMonth { get; }
        public int Denominator { get; }
        public double MinJump { get; }
    }
}

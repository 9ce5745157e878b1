namespace CapitalBroker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Core.BaseBroker;

    /// <summary>
    /// Turns Capital's TAIFEX futures codes, product plus month letter (A to L) plus the year's
    /// last digit such as "TXFL6", into the platform's "YYYYMM.PRODUCT" and back, by the product
    /// table in the converter file.
    /// </summary>
    public class CapitalSymbolConverter
    {
        private readonly Dictionary<string, string> _toCapital;

        public CapitalSymbolConverter(string xmlPath)
        {
            _toCapital = XDocument.Load(xmlPath).Root.Elements("Product")
                .ToDictionary(e => (string)e.Attribute("Fenvivia"), e => (string)e.Attribute("Capital"));
        }

        /// <summary>A code that is not a futures code of the table is given back as it is.</summary>
        public string GetSymbolString_CaptialToFenvivia(string capitalCode)
        {
            if (capitalCode.Length < 3)
            {
                return capitalCode;
            }
            string product = _toCapital.FirstOrDefault(p => p.Value == capitalCode.Substring(0, capitalCode.Length - 2)).Key;
            int month = capitalCode[capitalCode.Length - 2] - 'A' + 1;
            if (product == null || month < 1 || month > 12 || !char.IsDigit(capitalCode[capitalCode.Length - 1]))
            {
                return capitalCode;
            }
            // The nearest year, from this one on, that ends in the digit.
            int year = DateTime.Now.Year / 10 * 10 + (capitalCode[capitalCode.Length - 1] - '0');
            if (year < DateTime.Now.Year)
            {
                year += 10;
            }
            return $"{year}{month:00}.{product}";
        }

        /// <summary>Capital's code for a futures symbol of the table; any other symbol's own code.</summary>
        public string GetSymbolString_FenviviaToCaptial(Symbol symbol)
        {
            if (symbol.YYYYMM == 0 || !_toCapital.TryGetValue(symbol.O_Code, out string capital))
            {
                return symbol.O_Code;
            }
            return capital + (char)('A' + symbol.YYYYMM % 100 - 1) + symbol.YYYYMM / 100 % 10;
        }
    }
}

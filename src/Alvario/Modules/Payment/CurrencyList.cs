using System.Collections.Generic;

namespace Alvario.Modules.Payment
{
    public static class CurrencyList
    {
        private static readonly Dictionary<string, string> symbols = new Dictionary<string, string>
        {
            { "USD", "$" },
            { "EUR", "€" },
            { "GBP", "£" },
            { "JPY", "¥" },
            { "CNY", "¥" },
            { "INR", "₹" },
            { "KRW", "₩" },
            { "RUB", "₽" },
            { "TRY", "₺" },
            { "PLN", "zł" },
            { "BRL", "R$" }
        };

        /// <summary>
        /// The symbol for an ISO 4217 code; a code without a symbol in the list is given back as it
        /// is.
        /// </summary>
        public static string GetSymbol(string isoCode)
        {
            string symbol;
            if (isoCode != null && symbols.TryGetValue(isoCode, out symbol))
            {
                return symbol;
            }
            return isoCode;
        }
    }
}

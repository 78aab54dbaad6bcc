using System.Collections.Generic;

/// <summary>
/// Maps ISO 4217 currency codes from the store onto the symbols shown next to prices.
/// </summary>
public static class CurrencyCodeMapper
{
    private static readonly Dictionary<string, string> mSymbols = new Dictionary<string, string>
    {
        { "USD", "$" }, { "EUR", "€" }, { "GBP", "£" }, { "JPY", "¥" }, { "CNY", "¥" },
        { "RUB", "₽" }, { "UAH", "₴" }, { "INR", "₹" }, { "KRW", "₩" }, { "TRY", "₺" },
        { "PLN", "zł" }, { "BRL", "R$" }, { "CAD", "CA$" }, { "AUD", "A$" }, { "MXN", "MX$" },
        { "CHF", "CHF" }, { "SEK", "kr" }, { "NOK", "kr" }, { "DKK", "kr" }, { "CZK", "Kč" },
        { "ILS", "₪" }, { "VND", "₫" }, { "PHP", "₱" }, { "THB", "฿" }, { "NGN", "₦" }
    };

    /// <summary>
    /// An unknown code is returned as it is, so the price still names its currency.
    /// </summary>
    public static string GetCurrencySymbol(string iCurrencyCode)
    {
        string lSymbol;
        return mSymbols.TryGetValue(iCurrencyCode.ToUpperInvariant(), out lSymbol) ? lSymbol : iCurrencyCode;
    }
}

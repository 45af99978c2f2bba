namespace PriraLor.Core;

/// <summary>The currencies the converter offers: common ISO 4217 codes with their English names.</summary>
public static class CurrencyCatalogue
{
    private static readonly (string Code, string Name)[] All =
    [
        ("USD", "US dollar"), ("EUR", "Euro"), ("GBP", "Pound sterling"), ("AED", "UAE dirham"),
        ("SAR", "Saudi riyal"), ("QAR", "Qatari riyal"), ("KWD", "Kuwaiti dinar"), ("BHD", "Bahraini dinar"),
        ("OMR", "Omani rial"), ("JOD", "Jordanian dinar"), ("EGP", "Egyptian pound"), ("MAD", "Moroccan dirham"),
        ("TRY", "Turkish lira"), ("ILS", "Israeli new shekel"), ("INR", "Indian rupee"), ("PKR", "Pakistani rupee"),
        ("BDT", "Bangladeshi taka"), ("LKR", "Sri Lankan rupee"), ("PHP", "Philippine peso"), ("IDR", "Indonesian rupiah"),
        ("MYR", "Malaysian ringgit"), ("SGD", "Singapore dollar"), ("THB", "Thai baht"), ("CNY", "Chinese yuan"),
        ("HKD", "Hong Kong dollar"), ("JPY", "Japanese yen"), ("KRW", "South Korean won"), ("AUD", "Australian dollar"),
        ("NZD", "New Zealand dollar"), ("CAD", "Canadian dollar"), ("MXN", "Mexican peso"), ("BRL", "Brazilian real"),
        ("CHF", "Swiss franc"), ("SEK", "Swedish krona"), ("NOK", "Norwegian krone"), ("DKK", "Danish krone"),
        ("PLN", "Polish złoty"), ("RUB", "Russian ruble"), ("ZAR", "South African rand"), ("NGN", "Nigerian naira"),
    ];

    /// <summary>The codes, in the order the pickers show them.</summary>
    public static IReadOnlyList<string> Codes { get; } = [.. All.Select(c => c.Code)];

    /// <summary>The codes the reference line converts to.</summary>
    public static IReadOnlyList<string> Popular { get; } = ["USD", "EUR", "GBP", "AED", "SAR", "INR", "JPY"];

    /// <summary>The English name of <paramref name="code"/>, or the code itself when it is not in the list.</summary>
    public static string Name(string code) =>
        All.FirstOrDefault(c => c.Code == code).Name ?? code;
}

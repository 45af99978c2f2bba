namespace Valnovik.Common;

/// One product of the maker: the name people see, the name its folders and files use, its id
/// and version, and what a product may add (its publisher line, store id and help address).
public sealed record ProductInfo(string DisplayName, string Name, string Id, string Version,
    string Publisher = "", string? StoreId = null, string? HelpUrl = null);

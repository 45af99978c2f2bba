namespace PriraLor.Core;

/// <summary>Where the outside services (rates, translation) are reached: their public addresses,
/// or one server on this machine when <see cref="Variable"/> is set.</summary>
public static class ServiceAddress
{
    /// <summary>The environment variable, e.g. <c>http://127.0.0.1:8787</c>, that replaces the scheme and host of every service.</summary>
    public const string Variable = "PRIRALOR_SERVICES";

    /// <summary><paramref name="url"/>, or its path and query on the server the variable names.</summary>
    public static string Of(string url) =>
        Environment.GetEnvironmentVariable(Variable) is { Length: > 0 } local
            ? local.TrimEnd('/') + url.Substring(url.IndexOf('/', url.IndexOf("://", StringComparison.Ordinal) + 3))
            : url;
}

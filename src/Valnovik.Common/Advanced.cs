namespace Valnovik.Common;

/// One feature of the upgrade: its id, title, a one-sentence detail and the group it is
/// listed under.
public sealed record LockedFeature(string Id, string Title, string Detail, string Group = "");

/// One group of features under a shared heading.
public sealed record FeatureGroup(string Title, IReadOnlyList<LockedFeature> Features);

/// The catalogue the locked mode shows: the product, its pitch, and every locked feature,
/// checked for ids, titles and details and gathered into groups.
public sealed class AdvancedCatalog
{
    private readonly Dictionary<string, LockedFeature> _byId;

    public AdvancedCatalog(ProductInfo product, string pitch, IEnumerable<LockedFeature> features)
    {
        Product = product ?? throw new ArgumentNullException(nameof(product));
        Pitch = (pitch ?? "").Trim();
        // The input is enumerated once into a private list, so later changes to the source don't
        // reach the catalogue.
        Features = (features ?? throw new ArgumentNullException(nameof(features))).ToList().AsReadOnly();
        _byId = new Dictionary<string, LockedFeature>(StringComparer.Ordinal);
        foreach (var feature in Features)
        {
            if (feature is null)
                throw new ArgumentException("The ADVANCED list has an empty entry.", nameof(features));
            if (string.IsNullOrWhiteSpace(feature.Id))
                throw new ArgumentException($"\"{feature.Title}\" needs an id.", nameof(features));
            if (string.IsNullOrWhiteSpace(feature.Title))
                throw new ArgumentException($"The feature \"{feature.Id}\" needs a title.", nameof(features));
            if (string.IsNullOrWhiteSpace(feature.Detail))
                throw new ArgumentException($"The feature \"{feature.Id}\" needs a one-sentence detail.", nameof(features));
            // Ids compare ordinally, so "Export" and "export" are distinct ids; a repeated id
            // stops construction.
            if (!_byId.TryAdd(feature.Id, feature))
                throw new ArgumentException($"The feature id \"{feature.Id}\" is listed twice.", nameof(features));
        }
        // Groups come out in the order their first feature is listed, and each group keeps list
        // order. A null or blank group becomes "", and trimming merges "Tools " with "Tools".
        Groups = Features.GroupBy(f => (f.Group ?? "").Trim())
            .Select(g => new FeatureGroup(g.Key, g.ToList().AsReadOnly())).ToList().AsReadOnly();
    }

    public ProductInfo Product { get; }
    public string Pitch { get; }
    public IReadOnlyList<LockedFeature> Features { get; }
    public IReadOnlyList<FeatureGroup> Groups { get; }

    /// <summary>
    /// A null id throws rather than returning false.
    /// </summary>
    public bool Contains(string id) => _byId.ContainsKey(id);

    public LockedFeature Get(string id) =>
        _byId.TryGetValue(id, out var feature)
            ? feature
            : throw new KeyNotFoundException($"\"{id}\" is not in {Product.Name}'s ADVANCED list.");
}

using PriraLor.Core;

namespace ElbeTra;

internal sealed partial class MainForm
{
    /// <summary>The converter's exchange rates, kept in the program's local data folder for offline use.</summary>
    private readonly RateService _rates = new(Path.Combine(Runtime.Paths.LocalDataDir, "Rates"));
}

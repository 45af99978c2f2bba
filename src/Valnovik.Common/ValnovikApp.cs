namespace Valnovik.Common;

/// The start every product shares.
public static class ValnovikApp
{
    /// Visual styles, the main form and its message loop; the exit code. A product with a
    /// locked mode passes its catalogue; this one passes null.
    public static int Run(ProductInfo product, string[] args, Func<Form> createMainForm, AdvancedCatalog? locked)
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        using var form = createMainForm();
        Application.Run(form);
        return 0;
    }
}

// Stand-in for Microsoft Edge WebView2 (Microsoft.Web.WebView2.Core and .WinForms), which needs Windows and Edge.
namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Placeholder { }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public sealed class WebView2Placeholder { }
}

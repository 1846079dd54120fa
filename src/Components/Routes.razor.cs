/*
 * Builds the app's routing tree in code. A Router looks for routable components in the MauiProgram
 * assembly and shows NotFound for unmatched paths. For each match it renders a RouteView with
 * MainLayout as the default layout, then a FocusOnNavigate for the same RouteData. Sequence
 * numbers 0–10 are fixed per call site so the renderer's diff can pair frames across renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using ValnoRio;
using ValnoRio.Components;

namespace ValnoRio.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
        // Only @page components in this assembly are routable.
        builder.AddComponentParameter(1, "AppAssembly", typeof(global::ValnoRio.MauiProgram).Assembly);
        builder.AddComponentParameter(2, "NotFoundPage", typeof(global::ValnoRio.Components.Pages.NotFound));
        builder.AddAttribute(3, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<RouteData>)((routeData) => (builderRuta) => {
            builderRuta.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(4);
            builderRuta.AddComponentParameter(5, "RouteData", routeData);
            builderRuta.AddComponentParameter(6, "DefaultLayout", typeof(global::ValnoRio.Components.Layout.MainLayout));
            builderRuta.CloseComponent();
            builderRuta.AddMarkupContent(7, "\r\n        ");
            builderRuta.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(8);
            builderRuta.AddComponentParameter(9, "RouteData", routeData);
            // After each navigation, focus moves to the first element matching this CSS selector.
            builderRuta.AddComponentParameter(10, "Selector", "h1");
            builderRuta.CloseComponent();
        }));
        builder.CloseComponent();
    }
}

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
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
        __builder.AddComponentParameter(1, "AppAssembly", typeof(global::ValnoRio.MauiProgram).Assembly);
        __builder.AddComponentParameter(2, "NotFoundPage", typeof(global::ValnoRio.Components.Pages.NotFound));
        __builder.AddAttribute(3, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<RouteData>)((routeData) => (__builder2) => {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(4);
            __builder2.AddComponentParameter(5, "RouteData", routeData);
            __builder2.AddComponentParameter(6, "DefaultLayout", typeof(global::ValnoRio.Components.Layout.MainLayout));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(7, "\r\n        ");
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(8);
            __builder2.AddComponentParameter(9, "RouteData", routeData);
            __builder2.AddComponentParameter(10, "Selector", "h1");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}

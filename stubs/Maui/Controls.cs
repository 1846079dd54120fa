// Stand-in de Microsoft.Maui.Controls (Application, Window, ContentPage), del WindowHandler y del BlazorWebView de
// MAUI. El BlazorWebView sirve la carpeta de su HostPage y ejecuta sus RootComponents con Blazor Server: la página
// se abre en un navegador en lugar de WebView2.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
    public interface IActivationState
    {
    }

    public class PropertyMapper<TVirtualView, TViewHandler>
    {
        private readonly List<Action<TViewHandler, TVirtualView>> _mapeos = new();

        /// <summary>
        /// The key is ignored in this stub and every action runs once, in the order added, when the
        /// window is created; in MAUI the action is chained after any mapping already registered
        /// under that key and runs whenever that property is mapped.
        /// </summary>
        public void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method) => _mapeos.Add(method);

        internal void Aplicar(TViewHandler handler, TVirtualView view)
        {
            foreach (var metodo in _mapeos)
                metodo(handler, view);
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    public class WindowHandler(Microsoft.UI.Xaml.Window platformView)
    {
        public static PropertyMapper<Window, WindowHandler> Mapper { get; } = new();

        public Microsoft.UI.Xaml.Window PlatformView { get; } = platformView;
    }
}

namespace Microsoft.Maui.Controls
{
    public abstract class Application
    {
        protected abstract Window CreateWindow(IActivationState? activationState);

        internal Window CrearVentana() => CreateWindow(null);
    }

    public class View
    {
    }

    public class Page
    {
    }

    public class ContentPage : Page
    {
        public View? Content { get; set; }
    }

    public class Window(Page page)
    {
        public Page Page { get; } = page;
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string HostPage { get; set; } = "";

        public List<RootComponent> RootComponents { get; } = new();

        internal void Alojar(WebApplication web)
        {
            var carpeta = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, HostPage))!;
            var archivos = new StaticFileOptions { FileProvider = new PhysicalFileProvider(carpeta) };
            var registro = web.Services.GetRequiredService<IOptions<CircuitOptions>>().Value.RootComponents;

            var agregar = new StringBuilder();
            foreach (var raiz in RootComponents)
            {
                var identificador = raiz.ComponentType!.FullName!;
                registro.RegisterForJavaScript(raiz.ComponentType, identificador);
                agregar.Append($"Blazor.rootComponents.add(document.querySelector('{raiz.Selector}'), '{identificador}', {{}});");
            }
            var script = "(function () { var s = document.createElement('script'); s.src = '_framework/blazor.server.js'; " +
                "s.setAttribute('autostart', 'false'); " +
                $"s.onload = function () {{ Blazor.start().then(function () {{ {agregar} }}); }}; document.head.appendChild(s); }})();";

            web.UseStaticFiles(archivos);
            web.UseStaticFiles();
            web.MapBlazorHub();
            // A request for blazor.webview.js gets the script built above, which starts Blazor
            // Server and adds each root component, instead of the WebView runtime that MAUI serves
            // at that path.
            web.MapGet("/_framework/blazor.webview.js", () => Results.Text(script, "text/javascript"));
            web.MapFallbackToFile(Path.GetFileName(HostPage), archivos);
        }
    }

    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddServerSideBlazor();
            return services;
        }
    }
}

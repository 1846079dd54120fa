// Stand-in del arranque de .NET MAUI (MauiApp, MauiAppBuilder, UseMauiApp, fuentes y eventos de ciclo de vida).
// Los servicios que registra la app son los de un WebApplication de ASP.NET Core: los mismos que reciben las páginas.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        internal MauiApp(WebApplication web) => Web = web;

        internal WebApplication Web { get; }

        public IServiceProvider Services => Web.Services;

        public static MauiAppBuilder CreateBuilder() => new();
    }

    public sealed class MauiAppBuilder
    {
        internal WebApplicationBuilder Web { get; } =
            WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });

        public IServiceCollection Services => Web.Services;

        public MauiAppBuilder ConfigureFonts(Action<FontCollection> configureDelegate)
        {
            // The font files are only kept as a singleton list here; MAUI registers them so that
            // controls can use them by file name or alias.
            var fuentes = new FontCollection();
            configureDelegate(fuentes);
            Services.AddSingleton(fuentes);
            return this;
        }

        public MauiAppBuilder ConfigureLifecycleEvents(Action<LifecycleBuilder> configureDelegate)
        {
            // Each call adds its own singleton. Only the OnWindowCreated actions given through
            // AddWindows are kept, and OnLaunched runs them; no other MAUI lifecycle event is
            // raised.
            var windows = new WindowsLifecycleBuilder();
            configureDelegate(new LifecycleBuilder(windows));
            Services.AddSingleton(windows);
            return this;
        }

        public MauiApp Build()
        {
            // _framework/blazor.server.js llega como recurso web estático del ejecutable anfitrión.
            Web.WebHost.UseStaticWebAssets();
            return new MauiApp(Web.Build());
        }
    }

    public class FontCollection : List<(string Archivo, string? Alias)>
    {
        public FontCollection AddFont(string filename, string? alias = null)
        {
            Add((filename, alias));
            return this;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.Services.AddSingleton<Application, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public class LifecycleBuilder(WindowsLifecycleBuilder windows)
    {
        public LifecycleBuilder AddWindows(Action<WindowsLifecycleBuilder> configureDelegate)
        {
            configureDelegate(windows);
            return this;
        }
    }

    public class WindowsLifecycleBuilder
    {
        internal List<Action<Microsoft.UI.Xaml.Window>> AlCrearVentana { get; } = new();

        public WindowsLifecycleBuilder OnWindowCreated(Action<Microsoft.UI.Xaml.Window> del)
        {
            AlCrearVentana.Add(del);
            return this;
        }
    }
}

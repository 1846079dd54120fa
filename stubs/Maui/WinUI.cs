// Stand-in de WinUI 3 / Windows App SDK: la ventana, su árbol de elementos, el DispatcherQueue y la barra de título
// de AppWindow, con solo los miembros que usa ValnoRio. No hay ventana nativa: su contenido lo muestra un navegador.
// Las llamadas a APIs de Win32 (user32.dll) siguen fallando aquí, y las capturan los try/catch de la app.
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Microsoft.Maui
{
    // La aplicación WinUI de MAUI: crea la MauiApp, la ventana de la Application y su plataforma, y la muestra.
    public abstract class MauiWinUIApplication : Microsoft.UI.Xaml.Application
    {
        public IServiceProvider Services { get; private set; } = default!;

        public Controls.Application Application { get; private set; } = default!;

        protected abstract MauiApp CreateMauiApp();

        // Lo que el compilador XAML de WinUI genera a partir de App.xaml, que aquí no declara recursos.
        protected void InitializeComponent()
        {
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetRequiredService<Controls.Application>();

            var ventana = Application.CrearVentana();
            var nativa = new UI.Xaml.Window { Content = new Grid { Children = { new WebView2() } } };
            WindowHandler.Mapper.Aplicar(new WindowHandler(nativa), ventana);
            foreach (var ciclo in Services.GetServices<WindowsLifecycleBuilder>())
                foreach (var alCrear in ciclo.AlCrearVentana)
                    alCrear(nativa);

            ((ventana.Page as Controls.ContentPage)?.Content as AspNetCore.Components.WebView.Maui.BlazorWebView)?.Alojar(mauiApp.Web);
            mauiApp.Web.Start();
            // Start only returns once the web host shuts down, for example on Ctrl+C. Closing the
            // browser tab does not end the app, whereas closing a WinUI window does.
            Task.Run(() =>
            {
                mauiApp.Web.WaitForShutdown();
                Exit();
            });
            Console.WriteLine($"Ventana \"{nativa.Title}\": ábrela en el navegador en {string.Join(" o ", mauiApp.Web.Urls)}");
        }
    }
}

namespace Microsoft.UI.Xaml
{
    public class LaunchActivatedEventArgs
    {
    }

    public class ApplicationInitializationCallbackParams
    {
    }

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public abstract class Application
    {
        private readonly ManualResetEventSlim _salida = new();

        protected Application() => Current = this;

        public static Application Current { get; private set; } = default!;

        // Como el Main de WinUI: crea la aplicación, la lanza y espera a que termine.
        public static void Start(ApplicationInitializationCallback callback)
        {
            callback(new ApplicationInitializationCallbackParams());
            Current.OnLaunched(new LaunchActivatedEventArgs());
            Current._salida.Wait();
        }

        public void Exit() => _salida.Set();

        protected abstract void OnLaunched(LaunchActivatedEventArgs args);
    }

    public class Window
    {
        public bool ExtendsContentIntoTitleBar { get; set; }

        public string Title { get; set; } = "";

        public UIElement? Content { get; set; }

        public DispatcherQueue DispatcherQueue { get; } = new();
    }

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// This stub never raises Loaded. WinUI raises it when the element joins a loaded visual
        /// tree, so handlers attached to it do not run here.
        /// </summary>
        public event RoutedEventHandler? Loaded;

        public string Name { get; set; } = "";

        public ElementTheme RequestedTheme { get; set; }

        public Thickness Margin { get; set; }

        public double Height { get; set; } = double.NaN;

        public double MinHeight { get; set; }

        public double MaxHeight { get; set; } = double.PositiveInfinity;

        internal DependencyObject? Parent { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum ElementTheme
    {
        Default,
        Light,
        Dark
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }
    }

    public record struct GridLength(double Value);
}

namespace Microsoft.UI.Xaml.Controls
{
    public class UIElementCollection(FrameworkElement owner) : Collection<UIElement>
    {
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            if (item is FrameworkElement hijo)
                hijo.Parent = owner;
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() => Children = new UIElementCollection(this);

        public Brush? Background { get; set; }

        public UIElementCollection Children { get; }
    }

    public class Grid : Panel
    {
        public Thickness Padding { get; set; }

        public List<RowDefinition> RowDefinitions { get; } = new();

        // El stand-in no tiene Grid.SetRow: todo elemento queda en la primera fila.
        public static int GetRow(FrameworkElement element) => 0;
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = new(1);

        public double MinHeight { get; set; }

        public double MaxHeight { get; set; } = double.PositiveInfinity;
    }

    public class Border : FrameworkElement
    {
        public Thickness Padding { get; set; }
    }

    public class Control : FrameworkElement
    {
        public Brush? Background { get; set; }

        public Thickness Padding { get; set; }
    }

    public class WebView2 : Control
    {
    }

    public enum NavigationViewBackButtonVisible
    {
        Collapsed,
        Visible,
        Auto
    }

    public class NavigationView : Control
    {
        public bool IsTitleBarAutoPaddingEnabled { get; set; }

        public bool AlwaysShowHeader { get; set; }

        public object? Header { get; set; }

        public bool IsPaneVisible { get; set; }

        public bool IsPaneToggleButtonVisible { get; set; }

        public NavigationViewBackButtonVisible IsBackButtonVisible { get; set; }

        public bool IsSettingsVisible { get; set; }
    }
}

namespace Microsoft.UI.Xaml.Media
{
    public class Brush
    {
    }

    public class SolidColorBrush(Windows.UI.Color color) : Brush
    {
        public Windows.UI.Color Color { get; } = color;
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// Only a Panel's Children count as children here, and GetChild throws InvalidCastException
        /// for anything that is not a Panel. WinUI walks the real visual tree, including the
        /// children inside controls and a Border's child.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference) => (reference as Panel)?.Children.Count ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((Panel)reference).Children[childIndex];

        public static DependencyObject? GetParent(DependencyObject reference) => (reference as FrameworkElement)?.Parent;
    }
}

namespace Microsoft.UI.Xaml.Media.Imaging
{
    public class BitmapImage
    {
    }
}

namespace Microsoft.UI.Xaml.Navigation
{
    public class NavigationEventArgs
    {
    }
}

namespace Microsoft.UI.Dispatching
{
    public delegate void DispatcherQueueHandler();

    // Sin hilo de interfaz nativo: el trabajo encolado se ejecuta en el acto.
    public class DispatcherQueue
    {
        /// <summary>
        /// The callback runs on the calling thread before TryEnqueue returns. WinUI queues it and
        /// runs it later on the queue's thread, so code that expects the callback not to have run
        /// yet behaves differently here.
        /// </summary>
        public bool TryEnqueue(DispatcherQueueHandler callback)
        {
            callback();
            return true;
        }
    }
}

namespace Microsoft.UI
{
    public record struct WindowId(ulong Value);

    public static class Win32Interop
    {
        public static WindowId GetWindowIdFromWindow(IntPtr hwnd) => new((ulong)hwnd);
    }
}

namespace Microsoft.UI.Windowing
{
    public class AppWindow
    {
        private static readonly Dictionary<WindowId, AppWindow> Ventanas = new();

        public string Title { get; set; } = "";

        public AppWindowPresenter Presenter { get; } = new OverlappedPresenter();

        public AppWindowTitleBar TitleBar { get; } = new();

        public static AppWindow GetFromWindowId(WindowId windowId)
        {
            lock (Ventanas)
            {
                if (!Ventanas.TryGetValue(windowId, out var ventana))
                    Ventanas[windowId] = ventana = new AppWindow();
                return ventana;
            }
        }

        /// <summary>
        /// Does nothing here; in WinUI it moves and resizes the window to the given rectangle in
        /// screen pixels.
        /// </summary>
        public void MoveAndResize(Windows.Graphics.RectInt32 rect)
        {
        }

        /// <summary>
        /// Ignored here; WinUI loads the icon file and shows it for the window.
        /// </summary>
        public void SetIcon(string iconPath)
        {
        }
    }

    public class AppWindowPresenter
    {
    }

    public class OverlappedPresenter : AppWindowPresenter
    {
        public bool IsAlwaysOnTop { get; set; }

        public bool IsMaximizable { get; set; } = true;

        public bool IsResizable { get; set; } = true;
    }

    public enum IconShowOptions
    {
        ShowIconAndSystemMenu,
        HideIconAndSystemMenu
    }

    public class AppWindowTitleBar
    {
        public bool ExtendsContentIntoTitleBar { get; set; }

        public IconShowOptions IconShowOptions { get; set; }

        public Windows.UI.Color? BackgroundColor { get; set; }

        public Windows.UI.Color? ForegroundColor { get; set; }

        public Windows.UI.Color? InactiveBackgroundColor { get; set; }

        public Windows.UI.Color? InactiveForegroundColor { get; set; }

        public Windows.UI.Color? ButtonBackgroundColor { get; set; }

        public Windows.UI.Color? ButtonForegroundColor { get; set; }

        public Windows.UI.Color? ButtonHoverBackgroundColor { get; set; }

        public Windows.UI.Color? ButtonHoverForegroundColor { get; set; }

        public Windows.UI.Color? ButtonInactiveBackgroundColor { get; set; }

        public Windows.UI.Color? ButtonInactiveForegroundColor { get; set; }

        public static bool IsCustomizationSupported() => true;
    }

    public enum DisplayAreaFallback
    {
        None,
        Primary,
        Nearest
    }

    public class DisplayArea
    {
        public Windows.Graphics.RectInt32 WorkArea { get; private init; }

        // Sin monitores que consultar: un área de trabajo de 1920x1040 en el origen.
        public static DisplayArea GetFromWindowId(WindowId windowId, DisplayAreaFallback displayAreaFallback) =>
            new() { WorkArea = new Windows.Graphics.RectInt32(0, 0, 1920, 1040) };
    }
}

namespace WinRT.Interop
{
    public static class WindowNative
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, object> Handles = new();
        private static long _siguiente;

        /// <summary>
        /// Gives each object its own number (1, 2, 3...) for as long as the object lives, not the
        /// native HWND that WinRT returns, so Win32 calls made with it find no window.
        /// </summary>
        public static IntPtr GetWindowHandle(object target) =>
            (IntPtr)(long)Handles.GetValue(target, _ => Interlocked.Increment(ref _siguiente));
    }
}

namespace Windows.Graphics
{
    public record struct RectInt32(int X, int Y, int Width, int Height);
}

namespace Windows.UI
{
    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);
    }
}

using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI.Windowing;
using System.Runtime.InteropServices;
using ValnoRio.Services;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Supabase;

namespace ValnoRio;

/// <summary>
/// The window and AppWindow are kept in static fields, so only the most recently created window
/// follows theme changes.
/// </summary>
public static class MauiProgram
{
	// Referencias guardadas para sincronizar la barra con el tema
	private static AppWindow? _appWindowActual;
	private static Microsoft.UI.Xaml.Window? _windowActual;
	/// <summary>
	/// Makes the delayed Loaded fix run once per window. Each new window resets it to false.
	/// </summary>
	private static bool _barraOcultada = false;

	// API Win32: DPI real de la ventana (100% → 96, 150% → 144, 200% → 192)
	[DllImport("user32.dll")]
	private static extern uint GetDpiForWindow(IntPtr hwnd);

	public static MauiApp CreateMauiApp()
	{
		// WebView2: datos de navegador (caché, sesión, cookies) en LocalAppData — evita fallos en Program Files.
		try
		{
			// WebView2 reads this variable when it starts, so it has to be set before the app and
			// its WebView are built.
			var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var webViewDir = Path.Combine(local, "ValnoRio", "WebView2");
			Directory.CreateDirectory(webViewDir);
			Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", webViewDir);
		}
		catch
		{
			// Si falla la ruta personalizada, WebView2 usa su carpeta por defecto junto al exe
		}

		var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });
		builder.Services.AddMauiBlazorWebView();
		// One client with a 30 s timeout serves every singleton. A bank call that hangs ends as a
		// timeout, and BdvConciliacionService reports it as ERROR.
		builder.Services.AddSingleton<HttpClient>(sp => {
    var handler = new HttpClientHandler();
    var client = new HttpClient(handler);
    client.Timeout = TimeSpan.FromSeconds(30); // 30 segundos para evitar que corte por red lenta
    return client;
});
builder.Services.AddSingleton<AppStateService>();
builder.Services.AddSingleton<BdvConciliacionService>();
builder.Services.AddSingleton<ReporteExportService>();

        // Configuración de Supabase
        string supabaseUrl = "https://YOUR_PROJECT_REF.supabase.co";
        string supabaseKey = "YOUR_SUPABASE_PUBLISHABLE_KEY";

        var options = new SupabaseOptions
        {
            AutoRefreshToken = true,
            AutoConnectRealtime = true
        };

        // Registro del cliente como Singleton para toda la app
        builder.Services.AddSingleton(provider => new Client(supabaseUrl, supabaseKey, options));

		// Propietario de la ventana: sin título Maui \u2192 no se crea la barra global (evita duplicados e iconos grises)
		WindowHandler.Mapper.AppendToMapping("QuitarBarraMaui", (handler, view) =>
		{
			// This runs for every window mapping. Only the WinUI Window is touched.
			if (handler.PlatformView is Microsoft.UI.Xaml.Window win)
			{
				win.ExtendsContentIntoTitleBar = false;
				win.Title = "ValnoRio"; // Título sin icono ni barra
			}
		});

		builder.ConfigureLifecycleEvents(events =>
		{
			events.AddWindows(windowsLifecycleBuilder =>
			{
				windowsLifecycleBuilder.OnWindowCreated(window =>
				{
					_windowActual = window;
					// Barra de título nativa (la misma que el explorador), coloreada con el tema activo
					_barraOcultada = false;
					window.ExtendsContentIntoTitleBar = false;
					window.Title = "ValnoRio";

					// Deferred to the window's dispatcher so the native handle and AppWindow are
					// available once OnWindowCreated has returned.
					window.DispatcherQueue.TryEnqueue(() =>
						{
							try
							{
								var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
								var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
								var appWindow = AppWindow.GetFromWindowId(windowId);
								_appWindowActual = appWindow;
								appWindow.Title = "ValnoRio"; // Título de la ventana nativa

								// DPI real del monitor donde está la ventana (no asumir 96)
								uint dpi = GetDpiForWindow(hwnd);
								// Converts logical size to physical pixels: at 144 DPI the scale
								// is 1.5, so the window becomes 600x1050. A DPI of 0 falls back to
								// 1.0.
								double scale = dpi > 0 ? dpi / 96.0 : 1.0;

								var area = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);
								var workArea = area.WorkArea;

								// Tamaño en píxeles físicos: 400x700 (mobile-first, más ancho y alto)
								int widthPx = Math.Min((int)(400 * scale), workArea.Width - 20);
								// Clamped to the work area minus a 20/24 px margin, so at 150% on
								// a work area 728 px high the height is 704 rather than 1050.
								int heightPx = Math.Min((int)(700 * scale), workArea.Height - 24);
								// Docked 12 px from the right edge and centered vertically: with a
								// 1920-wide work area at X=0 and a width of 600, posX is 1308.
								int posX = workArea.X + workArea.Width - widthPx - 12;
								int posY = workArea.Y + (workArea.Height - heightPx) / 2;

								appWindow.MoveAndResize(new Windows.Graphics.RectInt32(posX, posY, widthPx, heightPx));

								// Other presenters get none of these settings.
								if (appWindow.Presenter is OverlappedPresenter presenter)
								{
									presenter.IsAlwaysOnTop = true;
									presenter.IsMaximizable = false;
									presenter.IsResizable = true; // Permitir redimensionar manualmente
								}

								// Tema (Preferencias): barra + fondo Blazor; recordar estado del usuario
								bool esClaro = false;
								try
								{
									// False, or a missing preference, means the dark theme.
									esClaro = Preferences.Default.Get(Components.Layout.MainLayout.PrefTemaKey, false);
								}
								catch
								{
									// Sin preferencias disponibles se usa el tema oscuro
								}
								// Runs after _appWindowActual is set. Before that point, only the
								// root background could be colored.
								AplicarTemaBarraWindows(esClaro);

								// Icono redondeado para la barra de título (appicon del proyecto; JPEG = icono blanco, no usar)
								string? icoPath = new[]
								{
									Path.Combine(AppContext.BaseDirectory, "appicon.ico"),
									Path.Combine(AppContext.BaseDirectory, "Platforms", "Windows", "appicon.ico"),
								}.FirstOrDefault(File.Exists);

								if (icoPath != null)
									appWindow.SetIcon(icoPath);

								// Un único ajuste tardío (tras primer pintado; reintentos eliminaban el padding del HTML)
								if (window.Content is Microsoft.UI.Xaml.FrameworkElement contenidoVentana)
								{
									// Loaded can fire more than once. The flag is set before any
									// work, so the fix runs once per window, plus one more pass
									// 150 ms later for elements that Maui adds after the first
									// layout.
									contenidoVentana.Loaded += async (_, _) =>
									{
										if (_barraOcultada)
											return;
										_barraOcultada = true;
										OcultarBarraDuplicadaMaui(window);
										try
										{
											// Read again because the theme may have changed
											// between window creation and the first Loaded.
											esClaro = Preferences.Default.Get(Components.Layout.MainLayout.PrefTemaKey, false);
										}
										catch
										{
											// Sin preferencias disponibles se conserva el tema leído al crear la ventana
										}
										AplicarTemaBarraWindows(esClaro);
										await Task.Delay(150);
										window.DispatcherQueue.TryEnqueue(() => OcultarBarraDuplicadaMaui(window));
									};
								}
							}
							catch
							{
								// Ajustes de ventana no críticos; si fallan, la app funciona igual
							}
						});
				});
			});
		});

		return builder.Build();
	}

	/// <summary>
	/// Colores de la barra nativa Windows (misma API que Chrome/Edge: AppWindowTitleBar).
	/// Fondo, texto, barras inactivas y 'strip' de botones CMD se alinean con la paleta ValnoRio.
	/// </summary>
	public static void AplicarTemaBarraWindows(bool esClaro)
	{
		// Safe to call before a window exists: with both references null nothing changes.
		try
		{
			// Alineación con ValnoRio.html (--bg-color y --gold-border / fondo app)
			Windows.UI.Color fondoBarra = esClaro
				? Windows.UI.Color.FromArgb(255, 241, 245, 249)   // main-content, sidebar, --bg-color
				: Windows.UI.Color.FromArgb(255, 7, 10, 14);      // --bg-color dark, #sidebar-area

			// Color en el elemento raíz de Maui (misma área que la WebView) — fondo coherente
			if (_windowActual?.Content is Microsoft.UI.Xaml.FrameworkElement fe)
			{
				// The root gets the same color as the title bar so no other colored strip shows
				// between them. Only a Panel or Control root can take a Background; other roots
				// only get RequestedTheme.
				fe.RequestedTheme = esClaro
					? Microsoft.UI.Xaml.ElementTheme.Light
					: Microsoft.UI.Xaml.ElementTheme.Dark;
				var brushRaiz = new Microsoft.UI.Xaml.Media.SolidColorBrush(fondoBarra);
				switch (fe)
				{
					case Microsoft.UI.Xaml.Controls.Panel pan:
						pan.Background = brushRaiz;
						break;
					case Microsoft.UI.Xaml.Controls.Control ctl:
						ctl.Background = brushRaiz;
						break;
				}
			}

			// Without customization support the root is still colored, but the title bar keeps its
			// system colors.
			if (_appWindowActual == null || !AppWindowTitleBar.IsCustomizationSupported())
				return;

			var tb = _appWindowActual.TitleBar;
			tb.ExtendsContentIntoTitleBar = false;
			tb.IconShowOptions = IconShowOptions.ShowIconAndSystemMenu;

			if (esClaro)
			{
				// Claro: fondo papel/pizarra v10, texto slate oscuro, hover strip ligero
				Windows.UI.Color fgClaro = Windows.UI.Color.FromArgb(255, 15, 23, 42);
				Windows.UI.Color fgClaroDim = Windows.UI.Color.FromArgb(255, 100, 116, 139);
				Windows.UI.Color hoverSlate = Windows.UI.Color.FromArgb(255, 226, 232, 240);

				tb.BackgroundColor = fondoBarra;
				tb.ForegroundColor = fgClaro;
				tb.InactiveBackgroundColor = fondoBarra;
				tb.InactiveForegroundColor = fgClaroDim;
				// Bordes / cajas que parecían grises del sistema → mismo fondo que la barra (no #E0E0E0)
				tb.ButtonBackgroundColor = fondoBarra;
				tb.ButtonForegroundColor = fgClaro;
				tb.ButtonHoverBackgroundColor = hoverSlate;
				tb.ButtonHoverForegroundColor = fgClaro;
				tb.ButtonInactiveBackgroundColor = fondoBarra;
				tb.ButtonInactiveForegroundColor = fgClaroDim;
			}
			else
			{
				// Oscuro: bg #070a0e, texto slate-50/400, hover azul apagado (estilo barra Chrome en oscuro)
				Windows.UI.Color fgOscuro = Windows.UI.Color.FromArgb(255, 248, 250, 252);
				Windows.UI.Color fgOscuroDim = Windows.UI.Color.FromArgb(255, 148, 163, 184);
				Windows.UI.Color hoverMauve = Windows.UI.Color.FromArgb(255, 30, 41, 59);

				tb.BackgroundColor = fondoBarra;
				tb.ForegroundColor = fgOscuro;
				tb.InactiveBackgroundColor = fondoBarra;
				tb.InactiveForegroundColor = fgOscuroDim;
				tb.ButtonBackgroundColor = fondoBarra;
				tb.ButtonForegroundColor = fgOscuro;
				tb.ButtonHoverBackgroundColor = hoverMauve;
				tb.ButtonHoverForegroundColor = fgOscuro;
				tb.ButtonInactiveBackgroundColor = fondoBarra;
				tb.ButtonInactiveForegroundColor = fgOscuroDim;
			}
		}
		catch
		{
			// Tema de barra no crítico si la versión de Windows no soporta ciertos colores
		}
	}

	// --- Ocultar barra de título de Blazor/Maui con fondo gris ---
	private static void OcultarBarraDuplicadaMaui(Microsoft.UI.Xaml.Window window)
	{
		try
		{
			var root = window.Content;
			if (root == null) return;

			// Por nombre (si está disponible)
			var nombresConocidos = new[] {
				"AppTitleBar", "AppTitleBarContainer", "TitleBar", "TitleBarContainer"
			};
			// Properties looked up by reflection may not exist, which gives null, or may fail to
			// read. Each name is tried on its own so one failure doesn't stop the rest.
			foreach (var nombre in nombresConocidos)
			{
				try
				{
					var prop = root.GetType().GetProperty(nombre,
						System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					if (prop?.GetValue(root) is Microsoft.UI.Xaml.FrameworkElement barra && !ContieneWebView2(barra))
					{
						ColapsarContenedorBarra(barra);
					}
				}
				catch { }
			}

			// Por nombre de control (búsqueda en árbol)
			var nombresBarra = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"AppTitleBarContainer", "AppTitleBar", "AppTitleBarContentControl",
				"MauiAppTitleBarContainer", "WindowTitleBar", "MauiTitleBar",
				"NavigationViewTitleBar", "MauiToolbar", "HeaderContent",
				"TogglePaneTopPadding", "ContentTopPadding", "TopNavArea"
			};
			// Breadth-first walk of the visual tree. The WebView2 subtree is never entered, and a
			// matched container is collapsed without visiting its children.
			var cola = new Queue<Microsoft.UI.Xaml.DependencyObject>();
			cola.Enqueue(root);
			while (cola.Count > 0)
			{
				var nodo = cola.Dequeue();
				// No recursar dentro de WebView2: desactivaría CSS propio de la WebView y podría ocultar la barra de la web
				if (nodo is Microsoft.UI.Xaml.Controls.WebView2) continue;

				// Forzar OFF en todos los NavigationView (nombres varían por versión de Maui)
				if (nodo is Microsoft.UI.Xaml.Controls.NavigationView nav)
				{
					// Applies to every NavigationView outside the WebView2, whatever its name.
					nav.IsTitleBarAutoPaddingEnabled = false;
					nav.AlwaysShowHeader = false;
					nav.Header = null;
					nav.IsPaneVisible = false;
					nav.IsPaneToggleButtonVisible = false;
					nav.IsBackButtonVisible = Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed;
					nav.IsSettingsVisible = false;
				}
				// Names are compared case-insensitively. A match that contains the WebView2 is
				// skipped but still not descended into.
				if (nodo is Microsoft.UI.Xaml.FrameworkElement fe && !string.IsNullOrEmpty(fe.Name) && nombresBarra.Contains(fe.Name))
				{
					if (!ContieneWebView2(fe))
						ColapsarContenedorBarra(fe);
					continue;
				}
				// Recorrer hijos visuales para encontrar el contenedor de la barra
				int count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(nodo);
				for (int i = 0; i < count; i++)
					cola.Enqueue(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(nodo, i));
			}

			// --- Buscar el WebView2 y neutralizar padding PROPIO del HTML ---
			// Blazor Maui aplica padding-top al CONTENEDOR HIJO del WebView2 (calc(env(titlebar-area-height)+...))
			var webview = BuscarWebView2(root);
			if (webview != null)
			{
				// Recorrer desde el WebView2 hacia arriba al padre (Grid del WebView2) para neutralizar ajustes locales
				Microsoft.UI.Xaml.DependencyObject? actual = webview;
				// Walks from the WebView2 up to the window content. The WebView2 itself is left
				// alone, and on each ancestor only the top Margin and Padding are set to 0.
				while (actual != null)
				{
					if (actual != webview && actual is Microsoft.UI.Xaml.FrameworkElement elem)
					{
						// 1. Margin.Top y Padding.Top: poner en 0
						if (elem.Margin.Top > 0)
							elem.Margin = new Microsoft.UI.Xaml.Thickness(elem.Margin.Left, 0, elem.Margin.Right, elem.Margin.Bottom);
						// Border and Grid are not Controls, so each type's own Padding is handled
						// separately.
						if (elem is Microsoft.UI.Xaml.Controls.Control ctrl && ctrl.Padding.Top > 0)
							ctrl.Padding = new Microsoft.UI.Xaml.Thickness(ctrl.Padding.Left, 0, ctrl.Padding.Right, ctrl.Padding.Bottom);
						else if (elem is Microsoft.UI.Xaml.Controls.Border brd && brd.Padding.Top > 0)
							brd.Padding = new Microsoft.UI.Xaml.Thickness(brd.Padding.Left, 0, brd.Padding.Right, brd.Padding.Bottom);
						else if (elem is Microsoft.UI.Xaml.Controls.Grid g && g.Padding.Top > 0)
							g.Padding = new Microsoft.UI.Xaml.Thickness(g.Padding.Left, 0, g.Padding.Right, g.Padding.Bottom);
					}

					var padre = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(actual);
					if (padre is Microsoft.UI.Xaml.Controls.Grid padreGrid)
					{
						// Only when the element sits below row 0 of a multi-row Grid. Every row
						// above it gets zero height, and those rows' children are hidden unless
						// they contain the WebView2.
						if (actual is Microsoft.UI.Xaml.FrameworkElement fe && padreGrid.RowDefinitions.Count > 1)
						{
							// 2. A veces la barra está en una Fila del Grid inferior (RowDefinitions)
							int row = Microsoft.UI.Xaml.Controls.Grid.GetRow(fe);
							if (row > 0)
							{
								// Colapsar las filas anteriores; sus hijos solo si no contienen el WebView2
								for (int i = 0; i < row && i < padreGrid.RowDefinitions.Count; i++)
								{
									padreGrid.RowDefinitions[i].MinHeight = 0;
									padreGrid.RowDefinitions[i].MaxHeight = 0;
									padreGrid.RowDefinitions[i].Height = new Microsoft.UI.Xaml.GridLength(0);
									
									// Si la fila anterior tenía algo adentro, que se colapse también si no es WebView2
									foreach (Microsoft.UI.Xaml.UIElement e in padreGrid.Children)
									{
										if (e is Microsoft.UI.Xaml.FrameworkElement childElem && 
										    Microsoft.UI.Xaml.Controls.Grid.GetRow(childElem) == i && 
										    !ContieneWebView2(childElem))
										{
											childElem.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
											childElem.Height = 0;
											childElem.MinHeight = 0;
											childElem.MaxHeight = 0;
										}
									}
								}
							}
						}
					}
					
					// The root is processed before the loop stops.
					if (actual == root) break; // Subimos hasta la raíz
					actual = padre;
				}
			}
		}
		catch { }
	}

	/// <summary>
	/// Depth-first search that returns the first WebView2 in child order, or null.
	/// </summary>
	private static Microsoft.UI.Xaml.Controls.WebView2? BuscarWebView2(Microsoft.UI.Xaml.DependencyObject nodo)
	{
		if (nodo is Microsoft.UI.Xaml.Controls.WebView2 webview) return webview;
		int count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(nodo);
		for (int i = 0; i < count; i++)
		{
			var hijo = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(nodo, i);
			var resultado = BuscarWebView2(hijo);
			if (resultado != null) return resultado;
		}
		return null;
	}

	private static void ColapsarContenedorBarra(Microsoft.UI.Xaml.FrameworkElement barra)
	{
		barra.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
		barra.Height = 0;
		barra.MinHeight = 0;
		barra.MaxHeight = 0;
		barra.Margin = new Microsoft.UI.Xaml.Thickness(0);

		// With a single-row Grid, or a parent that isn't a Grid, only the element itself
		// collapses. The row collapses only if no sibling in it holds the WebView2.
		if (Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(barra) is Microsoft.UI.Xaml.Controls.Grid padreGrid)
		{
			// Solo colapsar la fila si no contiene el WebView2
			if (padreGrid.RowDefinitions.Count > 1)
			{
				int row = Microsoft.UI.Xaml.Controls.Grid.GetRow(barra);
				bool filaTieneWebView = false;
				foreach (Microsoft.UI.Xaml.UIElement e in padreGrid.Children)
				{
					if (e != barra && e is Microsoft.UI.Xaml.FrameworkElement fe && 
					    Microsoft.UI.Xaml.Controls.Grid.GetRow(fe) == row && 
					    ContieneWebView2(fe))
					{
						filaTieneWebView = true;
						break;
					}
				}
				if (!filaTieneWebView && row >= 0 && row < padreGrid.RowDefinitions.Count)
				{
					padreGrid.RowDefinitions[row].MinHeight = 0;
					padreGrid.RowDefinitions[row].MaxHeight = 0;
					padreGrid.RowDefinitions[row].Height = new Microsoft.UI.Xaml.GridLength(0);
				}
			}
		}
	}

	/// <summary>
	/// Walks the whole subtree on every call.
	/// </summary>
	private static bool ContieneWebView2(Microsoft.UI.Xaml.DependencyObject nodo)
	{
		if (nodo is Microsoft.UI.Xaml.Controls.WebView2) return true;
		int count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(nodo);
		for (int i = 0; i < count; i++)
		{
			if (ContieneWebView2(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(nodo, i)))
				return true;
		}
		return false;
	}
}

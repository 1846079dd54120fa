/*
 * Starts the whole application once per test collection and exposes its service provider, address
 * and user folder. The constructor isolates the user folder and database through environment
 * variables, starts ApiBdv on a free port and points BDV_CONCILIACION_URL at it. It then launches
 * the WinUI entry point on a background thread and polls until the host reports started.
 * PruebaConPrograma renders pages with bUnit, falling back to those services, so pages and tests
 * share one session and one Supabase client.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui;
using ValnoRio.Models;
using ValnoRio.Services;

namespace ValnoRio.Tests;

// El programa arrancado como lo arrancan sus usuarios (el Main de WinUI con ValnoRio.WinUI.App), sobre la base
// valnorio_pruebas, con el stand-in del BDV en un puerto libre y una carpeta de usuario temporal.
public sealed class Programa
{
    /// <summary>
    /// The environment is set before the app thread starts, since the Supabase client reads its
    /// connection string when it is constructed.
    /// </summary>
    public Programa()
    {
        // The temp folder becomes HOME, so reports written under Documents, which UltimoReporte
        // reads, stay inside it.
        CarpetaUsuario = Directory.CreateTempSubdirectory("valnorio-pruebas").FullName;
        Directory.CreateDirectory(Path.Combine(CarpetaUsuario, "Documents"));
        Environment.SetEnvironmentVariable("HOME", CarpetaUsuario);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(CarpetaUsuario, "datos"));
        // A connection string that is already set is kept; otherwise the tests use the
        // valnorio_pruebas database.
        Environment.SetEnvironmentVariable("SUPABASE_DB_CONNECTION",
            Environment.GetEnvironmentVariable("SUPABASE_DB_CONNECTION") ?? "Host=127.0.0.1;Username=valnorio;Password=valnorio;Database=valnorio_pruebas");

        // Port 0 lets the operating system choose a free port; banco.Urls holds the real address
        // once Start has run.
        var banco = ApiBdv.Crear(["--urls", "http://127.0.0.1:0"]);
        banco.Start();
        Environment.SetEnvironmentVariable("BDV_CONCILIACION_URL", banco.Urls.First() + "/getMovement");

        // The app's own server also binds a free port. Its real address is read back below through
        // IServerAddressesFeature.
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", "http://127.0.0.1:0");
        // Application.Start blocks for the app's lifetime, so it runs on its own background
        // thread, which does not keep the test process alive.
        new Thread(() => Microsoft.UI.Xaml.Application.Start(_ => new ValnoRio.WinUI.App())) { IsBackground = true }.Start();
        var limite = DateTime.Now.AddSeconds(60);
        // Loops until Current is a MauiWinUIApplication with Services and ApplicationStarted has
        // fired, checking every 100 ms and giving up after 60 seconds.
        while (Microsoft.UI.Xaml.Application.Current is not MauiWinUIApplication { Services: { } servicios }
               || !servicios.GetRequiredService<IHostApplicationLifetime>().ApplicationStarted.IsCancellationRequested)
        {
            if (DateTime.Now > limite) throw new TimeoutException("El programa no arrancó");
            Thread.Sleep(100);
        }
        Services = ((MauiWinUIApplication)Microsoft.UI.Xaml.Application.Current).Services;
        // Uses the first address the app's server bound.
        Direccion = new Uri(Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
    }

    public IServiceProvider Services { get; }
    public Uri Direccion { get; }
    public string CarpetaUsuario { get; }
}

/// <summary>
/// xUnit collection fixture: every class in this collection shares one Programa, and tests in one
/// collection do not run in parallel.
/// </summary>
[CollectionDefinition(nameof(Programa))]
public class ColeccionPrograma : ICollectionFixture<Programa>
{
}

// Pagos recibidos en los datos de muestra del stand-in del BDV (stubs/BdvConciliacion/pagos.json), key bdv-demo-0001.
public record Pago(string Letra, string Cedula, string Telefono, string Banco, string Referencia, string Monto, string Fecha, string Receptor = "04121234567")
{
    /// <summary>
    /// Amounts are strings as they are typed into the form. Receptor defaults to the Principal
    /// phone that CrearEmpresa stores.
    /// </summary>
    public static readonly Pago Banesco = new("V", "12345678", "04141234567", "0134", "000123456", "150", "2026-12-10");
    public static readonly Pago Mercantil = new("V", "20111222", "04247654321", "0105", "000654321", "82.50", "2026-12-10");
    public static readonly Pago Ubii = new("V", "5555555", "04160000000", "0102", "009988776", "45", "2026-12-10");
}

// Páginas renderizadas con los servicios del programa arrancado: la misma sesión, el mismo cliente de Supabase.
[Collection(nameof(Programa))]
public abstract class PruebaConPrograma : BunitContext
{
    /// <summary>
    /// The fallback provider resolves from the running app whatever the bUnit context lacks. Loose
    /// mode answers JS calls that have no setup. The shared session is cleared so each test starts
    /// logged out.
    /// </summary>
    protected PruebaConPrograma(Programa programa)
    {
        Programa = programa;
        Services.AddFallbackServiceProvider(programa.Services);
        JSInterop.Mode = JSRuntimeMode.Loose;
        Sesion.CerrarSesion();
    }

    protected Programa Programa { get; }
    protected AppStateService Sesion => Programa.Services.GetRequiredService<AppStateService>();
    protected Supabase.Client Supabase => Programa.Services.GetRequiredService<Supabase.Client>();
    /// <summary>
    /// Only the path is kept, for example "/maestro/panel".
    /// </summary>
    protected string Ruta => new Uri(Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath;

    /// <summary>
    /// Appends the first ten hex characters of a new GUID. For example, "m" gives an 11-character
    /// username.
    /// </summary>
    protected static string Unico(string prefijo) => prefijo + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// PIN 123456 is the one the login tests type for masters.
    /// </summary>
    protected async Task<VkUsuarioMaestro> CrearMaestro(bool activo = true) =>
        (await Supabase.From<VkUsuarioMaestro>().Insert(new VkUsuarioMaestro
        {
            NombreCompleto = "Dueño de Prueba", Username = Unico("m"), PinAcceso = "123456", Activo = activo
        })).Models.Single();

    protected async Task<VkEmpresa> CrearEmpresa(VkUsuarioMaestro maestro, string nombre = "Panadería El Sol") =>
        (await Supabase.From<VkEmpresa>().Insert(new VkEmpresa
        {
            MaestroId = maestro.Id, RazonSocial = nombre, Rif = "J-12345678-9",
            TelefonoDestino = "04121234567|Principal,04261112233|Caja 2", BdvApiKey = "bdv-demo-0001"
        })).Models.Single();

    /// <summary>
    /// PIN 654321 is the one the cashier login test types.
    /// </summary>
    protected async Task<VkUsuarioOperativo> CrearCajero(VkEmpresa empresa, bool activo = true) =>
        (await Supabase.From<VkUsuarioOperativo>().Insert(new VkUsuarioOperativo
        {
            EmpresaId = empresa.Id, NombreCajero = "Ana", IdentificadorCaja = "Caja 01", Username = Unico("c"), PinAcceso = "654321", Activo = activo
        })).Models.Single();

    // Un pago de 1200 Bs. al receptor "Caja 2" que el cajero ya verificó hoy.
    protected Task RegistrarPagoDeCajero(VkEmpresa empresa, VkUsuarioOperativo cajero) =>
        Supabase.From<VkAuditoriaConsulta>().Insert(new VkAuditoriaConsulta
        {
            EmpresaId = empresa.Id, OperadorId = cajero.Id, VerificadoPorNombre = "Caja 01 (Ana)", FechaHoraConsulta = DateTime.UtcNow,
            TelefonoDestino = "04261112233 (Caja 2)", CedulaPagador = "E84123456", TelefonoPagador = "04165550011", Referencia = "001122334",
            FechaPago = "2026-12-11", Importe = 1200m, ImporteTexto = "1200.00", BancoOrigen = "0102", MensajeBdv = "", EstadoInterno = "APROBADO"
        });

    /// <summary>
    /// Every audit row of the company, in no particular order.
    /// </summary>
    protected async Task<List<VkAuditoriaConsulta>> Consultas(VkEmpresa empresa) =>
        (await Supabase.From<VkAuditoriaConsulta>().Where(x => x.EmpresaId == empresa.Id).Get()).Models;

    /// <summary>
    /// Matches the first button whose text contains the given text, not equals it, and throws if
    /// there is none.
    /// </summary>
    protected static IElement Boton<T>(IRenderedComponent<T> pagina, string texto) where T : IComponent =>
        pagina.FindAll("button").First(b => b.TextContent.Contains(texto));

    // El botón de la tarjeta (empresa o cajero) que contiene el texto dado.
    protected static IElement BotonDe<T>(IRenderedComponent<T> pagina, string tarjeta, string texto, string boton) where T : IComponent =>
        pagina.FindAll(tarjeta).First(t => t.TextContent.Contains(texto)).QuerySelector(boton)!;

    /// <summary>
    /// The placeholder is placed inside a quoted CSS selector, so it must not contain a single
    /// quote.
    /// </summary>
    protected static IElement Campo<T>(IRenderedComponent<T> pagina, string placeholder) where T : IComponent =>
        pagina.Find($"input[placeholder='{placeholder}']");

    // Llena el formulario de verificación (el mismo en ambas páginas) y lo envía.
    protected static async Task Verificar<T>(IRenderedComponent<T> pagina, Pago pago, bool ubii = false) where T : IComponent
    {
        // Relies on the selects inside .vk-card coming in the order receptor, ID letter, bank.
        pagina.FindAll(".vk-card select")[0].Change(pago.Receptor);
        pagina.FindAll(".vk-card select")[1].Change(pago.Letra);
        pagina.FindAll(".vk-card select")[2].Change(pago.Banco);
        Campo(pagina, "Ej: 12345678").Change(pago.Cedula);
        Campo(pagina, "04XX1234567").Change(pago.Telefono);
        Campo(pagina, "N° de referencia").Change(pago.Referencia);
        Campo(pagina, "0.00").Change(pago.Monto);
        pagina.Find("input[type=date]").Change(pago.Fecha);
        if (ubii) pagina.Find(".vk-ubii-check").Change(true);
        await Boton(pagina, "VERIFICAR PAGO MÓVIL").ClickAsync(new());
    }

    /// <summary>
    /// Picks the newest file by write time, so a later export in the same test is the one returned.
    /// </summary>
    protected string UltimoReporte(string patron) =>
        new DirectoryInfo(Path.Combine(Programa.CarpetaUsuario, "Documents", "ValnoRio_Reportes"))
            .GetFiles(patron).OrderByDescending(f => f.LastWriteTimeUtc).First().FullName;
}

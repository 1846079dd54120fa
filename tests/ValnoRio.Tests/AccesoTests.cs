/*
 * Drives the login screen (Home) and both panels through bUnit, using the running program's shared
 * session and database. The tests cover master registration, login for each role and logout. Each
 * test seeds its own rows with unique usernames, so tests do not clash over the shared database.
 * Assertions read the visible error box, the current route and the AppStateService fields the
 * pages set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ValnoRio.Components.Pages;
using ValnoRio.Components.Pages.Cajero;
using ValnoRio.Components.Pages.Maestro;
using ValnoRio.Models;

namespace ValnoRio.Tests;

public class AccesoTests(Programa programa) : PruebaConPrograma(programa)
{
    /// <summary>
    /// Picks the role button, fills username and PIN by their placeholders, then clicks the first
    /// button whose text contains "INGRESAR COMO".
    /// </summary>
    private async Task Ingresar(IRenderedComponent<Home> home, string modo, string usuario, string pin)
    {
        await Boton(home, modo).ClickAsync(new());
        Campo(home, "Ej: caja01 o admin_empresa").Change(usuario);
        Campo(home, "••••••").Change(pin);
        await Boton(home, "INGRESAR COMO").ClickAsync(new());
    }

    [Fact]
    public async Task Registrar_un_maestro_valida_sus_datos_y_rechaza_un_usuario_tomado()
    {
        var tomado = await CrearMaestro();
        var home = Render<Home>();
        await Boton(home, "USUARIO MAESTRO").ClickAsync(new());
        await Boton(home, "Crear Cuenta Maestro").ClickAsync(new());
        Campo(home, "Ej: Inversiones Cyrolin C.A.").Change("Inversiones Cyrolin");
        Campo(home, "Ej: maria_ventas").Change(tomado.Username);
        // A five-digit PIN goes in together with a taken username. The first message being the PIN
        // rule shows that the format check wins over the duplicate check.
        Campo(home, "6 números").Change("12345");

        await Boton(home, "REGISTRAR Y ENTRAR").ClickAsync(new());
        Assert.Equal("Completa tu nombre, usuario y un PIN numérico de 6 dígitos.", home.Find(".vk-error-box").TextContent);

        Campo(home, "6 números").Change("123456");
        await Boton(home, "REGISTRAR Y ENTRAR").ClickAsync(new());
        // With a valid PIN, the same form now fails on the taken username.
        Assert.Equal("Ese nombre de usuario ya está en uso. Elige otro.", home.Find(".vk-error-box").TextContent);

        var nuevo = Unico("Nueva_");
        Campo(home, "Ej: maria_ventas").Change(nuevo);
        await Boton(home, "REGISTRAR Y ENTRAR").ClickAsync(new());

        // The lookup uses the lowercased name, so this expects the page to store usernames in
        // lowercase. Unico's output such as "Nueva_" plus hex is mixed case.
        var guardado = (await Supabase.From<VkUsuarioMaestro>().Where(x => x.Username == nuevo.ToLower()).Get()).Models.Single();
        Assert.Equal(("/maestro/panel", guardado.Id, "Inversiones Cyrolin"), (Ruta, Sesion.MaestroId, Sesion.NombreMaestro));
    }

    [Fact]
    public async Task El_maestro_ingresa_con_su_pin_salvo_pin_errado_o_cuenta_suspendida()
    {
        var maestro = await CrearMaestro();
        var suspendido = await CrearMaestro(activo: false);
        var home = Render<Home>();

        // Both failures and the final success happen on one rendered Home, so an error must not
        // block a retry.
        await Ingresar(home, "USUARIO MAESTRO", maestro.Username, "000000");
        Assert.Equal("Usuario Maestro o PIN incorrecto.", home.Find(".vk-error-box").TextContent);
        await Ingresar(home, "USUARIO MAESTRO", suspendido.Username, "123456");
        Assert.Equal("Esta cuenta maestra se encuentra suspendida.", home.Find(".vk-error-box").TextContent);
        // The uppercased username still logs in, so the username match must ignore case.
        await Ingresar(home, "USUARIO MAESTRO", maestro.Username.ToUpper(), "123456");

        Assert.Equal(("/maestro/panel", "MAESTRO", maestro.Id), (Ruta, Sesion.RolActual, Sesion.MaestroId));
    }

    [Fact]
    public async Task El_cajero_ingresa_con_su_pin_salvo_pin_errado_o_bloqueo()
    {
        var empresa = await CrearEmpresa(await CrearMaestro());
        var cajero = await CrearCajero(empresa);
        var bloqueado = await CrearCajero(empresa, activo: false);
        var home = Render<Home>();

        await Ingresar(home, "MODO CAJERO", cajero.Username, "111111");
        Assert.Equal("Usuario operativo o PIN incorrecto.", home.Find(".vk-error-box").TextContent);
        await Ingresar(home, "MODO CAJERO", bloqueado.Username, "654321");
        Assert.Equal("Tu usuario ha sido bloqueado por el Usuario Maestro.", home.Find(".vk-error-box").TextContent);
        await Ingresar(home, "MODO CAJERO", cajero.Username, "654321");

        // "Caja 01" is the box id CrearCajero always stores.
        Assert.Equal(("/cajero/verificador", cajero.Id, empresa.Id, "Caja 01"),
            (Ruta, Sesion.OperadorId, Sesion.EmpresaOperadorId, Sesion.IdentificadorCaja));
    }

    [Fact]
    public async Task Salir_cierra_la_sesion_de_ambos_roles_y_vuelve_al_login()
    {
        var maestro = await CrearMaestro();
        var empresa = await CrearEmpresa(maestro);
        var cajero = await CrearCajero(empresa);

        var nav = Services.GetRequiredService<NavigationManager>();
        (Sesion.RolActual, Sesion.MaestroId, Sesion.NombreMaestro) = ("MAESTRO", maestro.Id, maestro.NombreCompleto);
        nav.NavigateTo("/maestro/panel");
        var panel = Render<PanelMaestro>();
        // Waits for the company list to load. The empty InvokeAsync then lets the render after
        // loading finish, so "Salir" is clicked on the final markup.
        await panel.WaitForAssertionAsync(() => Assert.NotEmpty(panel.FindAll(".vk-company-selector")));
        await panel.InvokeAsync(() => { });
        await Boton(panel, "Salir").ClickAsync(new());
        // Logout must clear the selected company as well as the master id, and return to the root
        // route.
        Assert.Equal(("/", null, null), (Ruta, Sesion.MaestroId, Sesion.EmpresaSeleccionadaId));

        (Sesion.RolActual, Sesion.OperadorId, Sesion.EmpresaOperadorId) = ("OPERADOR", cajero.Id, empresa.Id);
        nav.NavigateTo("/cajero/verificador");
        var caja = Render<VerificadorCaja>();
        // "Panadería El Sol" is CrearEmpresa's default name, so seeing it proves the page loaded
        // the operator's company.
        await caja.WaitForAssertionAsync(() => Assert.Contains("Panadería El Sol", caja.Find(".vk-cajero-meta").TextContent));
        await caja.InvokeAsync(() => { });
        await Boton(caja, "Salir").ClickAsync(new());
        Assert.Equal(("/", null, null), (Ruta, Sesion.OperadorId, Sesion.EmpresaOperadorId));
    }
}

/*
 * Checks that the started program serves the host page and the WebView script that mounts Routes
 * into #app, with the login shown. It also checks that the theme chosen in MainLayout is read back
 * by a freshly rendered layout.
 */
using System.Net.Http;
using ValnoRio.Components;
using ValnoRio.Components.Layout;

namespace ValnoRio.Tests;

public class InicioYTemaTests(Programa programa) : PruebaConPrograma(programa)
{
    [Fact]
    public async Task Al_arrancar_la_ventana_muestra_Routes_con_el_login()
    {
        using var http = new HttpClient { BaseAddress = Programa.Direccion };
        Assert.Contains("<div id=\"app\">", await http.GetStringAsync("/"));
        var script = await http.GetStringAsync("/_framework/blazor.webview.js");
        // The script must mount the Routes component into the same #app element the root page
        // serves.
        Assert.Contains("document.querySelector('#app'), 'ValnoRio.Components.Routes'", script);

        var routes = Render<Routes>();

        Assert.Contains("VERIFI", routes.Find(".vk-app-name").TextContent);
        Assert.NotNull(routes.Find(".vk-theme-toggle"));
    }

    [Fact]
    public async Task El_tema_elegido_se_guarda_y_se_lee_al_volver_a_arrancar()
    {
        var layout = Render<MainLayout>();
        // The starting theme is read rather than assumed, because a toggle earlier in this process
        // may have saved either one.
        var claroAlInicio = layout.FindAll(".vk-light").Count > 0;

        await layout.Find(".vk-theme-toggle").ClickAsync(new());
        Assert.Equal(!claroAlInicio, layout.FindAll(".vk-light").Count > 0);

        // A second, separate MainLayout plays the part of a restart and must pick up the saved
        // theme.
        var reiniciado = Render<MainLayout>();
        Assert.Equal(!claroAlInicio, reiniciado.FindAll(".vk-light").Count > 0);
        // The toggle label names the theme the layout started in, which is the one a click would
        // switch back to.
        Assert.Contains(claroAlInicio ? "Modo Claro" : "Modo Oscuro", reiniciado.Find(".vk-theme-toggle").TextContent);
    }
}

/*
 * Drives the cashier verification page end to end. Each test first calls Caja, which creates a
 * master, company and cashier, fills the session as that operator, then renders the page at its
 * route. Helpers from the base class submit payments and read back the result box, the shift
 * counters, the stored queries and the exported files.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ValnoRio.Components.Pages.Cajero;
using ValnoRio.Models;

namespace ValnoRio.Tests;

public class VerificadorCajaTests(Programa programa) : PruebaConPrograma(programa)
{
    private VkEmpresa _empresa = default!;
    private VkUsuarioOperativo _cajero = default!;

    /// <summary>
    /// Must run first in each test, because it sets the _empresa and _cajero fields that later
    /// assertions use. The wait on the company name in the header holds until the page has finished
    /// loading.
    /// </summary>
    private async Task<IRenderedComponent<VerificadorCaja>> Caja()
    {
        _empresa = await CrearEmpresa(await CrearMaestro());
        _cajero = await CrearCajero(_empresa);
        (Sesion.RolActual, Sesion.OperadorId, Sesion.EmpresaOperadorId, Sesion.NombreCajero, Sesion.IdentificadorCaja) =
            ("OPERADOR", _cajero.Id, _empresa.Id, _cajero.NombreCajero, _cajero.IdentificadorCaja);
        Services.GetRequiredService<NavigationManager>().NavigateTo("/cajero/verificador");
        var caja = Render<VerificadorCaja>();
        await caja.WaitForAssertionAsync(() => Assert.Contains(_empresa.RazonSocial, caja.Find(".vk-cajero-meta").TextContent));
        await caja.InvokeAsync(() => { }); // tras el último render de la carga
        return caja;
    }

    private static string Resultado(IRenderedComponent<VerificadorCaja> caja) => caja.Find(".vk-result-box").TextContent;

    [Fact]
    public async Task El_cajero_verifica_pagos_limpia_el_formulario_y_suma_su_turno()
    {
        var caja = await Caja();

        // An out-of-range amount ends in the generic failure message. The query list checked below
        // has no entry for it, so nothing is stored.
        await Verificar(caja, Pago.Mercantil with { Monto = "825000000000000" });
        Assert.Contains("No se pudo completar la verificación", Resultado(caja));
        await Verificar(caja, Pago.Mercantil);
        Assert.StartsWith("✓ PAGO MÓVIL VERIFICADO", Resultado(caja));
        // After an approval the reference field is empty and the shift shows one payment of 82.50,
        // formatted with the current culture's N2 pattern.
        Assert.Equal(("", "1", 82.50m.ToString("N2")),
            (Campo(caja, "N° de referencia").GetAttribute("value"), caja.Find(".vk-shift-count").TextContent, caja.Find(".vk-shift-total").TextContent));
        // Submitting the same Mercantil payment again is reported as already verified, naming the
        // cashier who approved it.
        await Verificar(caja, Pago.Mercantil);
        Assert.Contains("Este pago ya fue verificado por Caja 01 (Ana)", Resultado(caja));
        await Verificar(caja, Pago.Ubii, ubii: true);
        Assert.StartsWith("✓ PAGO MÓVIL VERIFICADO", Resultado(caja));
        await Verificar(caja, Pago.Banesco with { Monto = "15" });
        Assert.StartsWith("✕ PAGO NO ENCONTRADO", Resultado(caja));
        await Verificar(caja, Pago.Banesco with { Telefono = "0414123" });
        // A short phone number is rejected before any lookup; like the failed first attempt, it
        // leaves no stored query.
        Assert.StartsWith("✕ FALTAN DATOS", Resultado(caja));

        // Only approvals count toward the shift: 127.50 − 82.50 means the Ubii payment added
        // 45.00.
        Assert.Equal(("2", 127.50m.ToString("N2")), (caja.Find(".vk-shift-count").TextContent, caja.Find(".vk-shift-total").TextContent));
        var consultas = (await Consultas(_empresa)).OrderBy(c => c.FechaHoraConsulta).ToList();
        Assert.Equal(new[] { "APROBADO", "DUPLICADO", "APROBADO", "NO_EXISTE" }, consultas.Select(c => c.EstadoInterno));
        Assert.All(consultas, c => Assert.Equal((_cajero.Id, "Caja 01 (Ana)"), (c.OperadorId!.Value, c.VerificadoPorNombre)));
        // Index 2, ordered by query time, is the Ubii approval, which also records the payer's ID
        // and origin bank.
        Assert.Equal(("V5555555", "0104"), (consultas[2].CedulaPagador, consultas[2].BancoOrigen));
    }

    [Fact]
    public async Task Un_cajero_bloqueado_mientras_trabaja_vuelve_al_login()
    {
        var caja = await Caja();
        // The cashier is deactivated in the database after the page has loaded, so the block is
        // only found when the next verification runs.
        _cajero.Activo = false;
        await Supabase.From<VkUsuarioOperativo>().Update(_cajero);

        await Verificar(caja, Pago.Mercantil);

        // The cashier is sent to the root route, the session loses its operator, and no query is
        // stored.
        Assert.Equal(("/", null), (Ruta, Sesion.OperadorId));
        Assert.Empty(await Consultas(_empresa));
    }

    [Fact]
    public async Task Mi_cierre_de_hoy_lista_los_pagos_aprobados_y_se_exporta_o_avisa_si_esta_vacio()
    {
        var caja = await Caja();
        await Boton(caja, "MI CIERRE DE HOY").ClickAsync(new());
        await caja.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(caja, "Descargar Excel").ClickAsync(new());
        // Exporting before any approval shows a warning.
        Assert.Equal("Aún no tienes pagos aprobados hoy para exportar.", caja.Find(".vk-result-box.warning").TextContent);

        await Boton(caja, "VERIFICAR PAGO").ClickAsync(new());
        await Verificar(caja, Pago.Banesco);
        await Verificar(caja, Pago.Mercantil with { Monto = "1" });
        await Boton(caja, "MI CIERRE DE HOY").ClickAsync(new());
        Assert.Contains("Ref: 000123456", caja.Find(".vk-history-item").TextContent);
        // The one-peso Mercantil attempt does not appear, so the daily close lists only the
        // approved Banesco payment.
        Assert.Single(caja.FindAll(".vk-history-item"));

        await caja.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(caja, "Descargar Excel").ClickAsync(new());
        var filas = File.ReadAllLines(UltimoReporte("ValnoRio_Cierre_*.csv"));
        // The file has two lines: the approved payment is the second, and one line comes before
        // it.
        Assert.Equal(2, filas.Length);
        Assert.EndsWith(";Caja 01 (Ana);04121234567 (Principal);000123456;150.00;V12345678;04141234567;Banesco;APROBADO", filas[1]);
        await caja.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(caja, "Generar Reporte").ClickAsync(new());
        Assert.Contains("RIF: J-12345678-9 • Cierre Caja 01 (Ana)", File.ReadAllText(UltimoReporte("ValnoRio_Reporte_*.html")));
    }
}

/*
 * Exercises the master panel end to end: first-company registration, editing, switching and
 * deleting companies, cashier management, payment verification against ApiBdv, and the daily
 * monitor with its exports. Each test puts a fresh master straight into AppStateService and
 * renders PanelMaestro. It then checks the visible banner and the rows read back through the
 * Supabase client. Expected bank outcomes depend on the Pago samples matching ApiBdv's payment
 * data for key bdv-demo-0001.
 */
using System.Globalization;
using ValnoRio.Components.Pages.Maestro;
using ValnoRio.Models;

namespace ValnoRio.Tests;

public class PanelMaestroTests(Programa programa) : PruebaConPrograma(programa)
{
    /// <summary>
    /// Sets the master session directly, skipping login. A master with no companies never shows the
    /// selector, so conEmpresas false skips that wait.
    /// </summary>
    private async Task<IRenderedComponent<PanelMaestro>> Panel(VkUsuarioMaestro maestro, bool conEmpresas = true)
    {
        (Sesion.RolActual, Sesion.MaestroId, Sesion.NombreMaestro) = ("MAESTRO", maestro.Id, maestro.NombreCompleto);
        var panel = Render<PanelMaestro>();
        if (conEmpresas)
            await panel.WaitForAssertionAsync(() => Assert.NotEmpty(panel.FindAll(".vk-company-selector")));
        await panel.InvokeAsync(() => { }); // tras el último render de la carga
        return panel;
    }

    /// <summary>
    /// The banner shows only the latest message, so each check must come right after the action it
    /// belongs to.
    /// </summary>
    private static string Aviso(IRenderedComponent<PanelMaestro> panel) => panel.Find(".vk-result-banner").TextContent;

    [Fact]
    public async Task La_primera_empresa_se_registra_con_sus_telefonos_receptores_y_su_api_key()
    {
        var maestro = await CrearMaestro();
        var panel = await Panel(maestro, conEmpresas: false);

        await Boton(panel, "Ver Más").ClickAsync(new());
        // The help dialog must show five images before ENTENDIDO closes it.
        Assert.Equal(5, panel.FindAll("img.vk-help-img").Count);
        await Boton(panel, "ENTENDIDO").ClickAsync(new());

        Campo(panel, "Ej: Panadería El Sol C.A.").Change("Panadería El Sol");
        // The RIF is typed in lowercase and is expected to be saved as "J-12345678-9".
        Campo(panel, "J-12345678-9").Change("j-12345678-9");
        // A seven-digit number triggers the 11-digit rule. The correct number is then added with
        // the label Principal.
        Campo(panel, "04XX1234567").Change("0412123");
        await Boton(panel, "AGREGAR TELÉFONO").ClickAsync(new());
        Assert.StartsWith("El teléfono receptor debe tener exactamente 11 dígitos", Aviso(panel));
        Campo(panel, "04XX1234567").Change("04121234567");
        Campo(panel, "Ej: Principal / Caja 2").Change("Principal");
        await Boton(panel, "AGREGAR TELÉFONO").ClickAsync(new());
        Campo(panel, "04XX1234567").Change("04261112233");
        // The comma in "Caja, 2" must be dropped, since stored phones are "number|label" pairs
        // joined by commas. The stored value shows "Caja 2".
        Campo(panel, "Ej: Principal / Caja 2").Change("Caja, 2");
        // The save fails first because no API key has been entered. The stored value later shows
        // that the number left in the input is saved without pressing AGREGAR.
        await Boton(panel, "GUARDAR EMPRESA").ClickAsync(new());
        Assert.StartsWith("Completa el nombre, al menos un teléfono", Aviso(panel));

        // The surrounding spaces must be trimmed before the key is stored.
        Campo(panel, "Pega aquí tu X-API-Key").Change(" bdv-demo-0001 ");
        await Boton(panel, "GUARDAR EMPRESA").ClickAsync(new());

        var empresa = (await Supabase.From<VkEmpresa>().Where(x => x.MaestroId == maestro.Id).Get()).Models.Single();
        Assert.Equal(("J-12345678-9", "04121234567|Principal,04261112233|Caja 2", "bdv-demo-0001"), (empresa.Rif, empresa.TelefonoDestino, empresa.BdvApiKey));
        // The receptor dropdown must list each stored pair as the number and its label.
        Assert.Equal(new[] { "📱 04121234567 — Principal", "📱 04261112233 — Caja 2" }, panel.FindAll(".vk-card select")[0].Children.Select(o => o.TextContent));
    }

    [Fact]
    public async Task Las_empresas_se_editan_se_alternan_y_se_eliminan_con_sus_cajeros_e_historial()
    {
        var maestro = await CrearMaestro();
        var primera = await CrearEmpresa(maestro, "Empresa Uno");
        var segunda = await CrearEmpresa(maestro, "Empresa Dos");
        var cajero = await CrearCajero(primera);
        var panel = await Panel(maestro);
        // Records one verification while the panel is on the company it selected at load.
        await Verificar(panel, Pago.Banesco);

        // Changing the selector must update EmpresaSeleccionadaId in the shared session.
        await panel.Find(".vk-company-selector").ChangeAsync(new() { Value = segunda.Id.ToString() });
        Assert.Equal(segunda.Id, Sesion.EmpresaSeleccionadaId);

        await Boton(panel, "Empresas").ClickAsync(new());
        // BotonDe picks the first card whose text contains the name, then that card's edit button.
        await BotonDe(panel, ".vk-card", "Empresa Dos", "button.vk-btn-edit").ClickAsync(new());
        Campo(panel, "Ej: Panadería El Sol C.A.").Change("Empresa Dos C.A.");
        await Boton(panel, "ACTUALIZAR EMPRESA").ClickAsync(new());
        Assert.Equal("Empresa Dos C.A.", (await Supabase.From<VkEmpresa>().Where(x => x.Id == segunda.Id).Get()).Models.Single().RazonSocial);

        await Boton(panel, "Empresas").ClickAsync(new());
        await BotonDe(panel, ".vk-card", "Empresa Uno", "button.vk-btn-delete").ClickAsync(new());
        // Deletion needs the confirmation step. Afterwards the company, its cashier and its audit
        // rows must all be gone, leaving one selector option.
        await Boton(panel, "SÍ, ELIMINAR").ClickAsync(new());

        Assert.Empty((await Supabase.From<VkEmpresa>().Where(x => x.Id == primera.Id).Get()).Models);
        Assert.Empty((await Supabase.From<VkUsuarioOperativo>().Where(x => x.Id == cajero.Id).Get()).Models);
        Assert.Empty(await Consultas(primera));
        Assert.Equal(new[] { "Empresa Dos C.A. (BDV) " }, panel.FindAll(".vk-company-selector option").Select(o => o.TextContent));
    }

    [Fact]
    public async Task Los_cajeros_se_crean_editan_bloquean_y_solo_se_eliminan_sin_pagos_verificados()
    {
        var maestro = await CrearMaestro();
        var empresa = await CrearEmpresa(maestro);
        var conPagos = await CrearCajero(empresa);
        await RegistrarPagoDeCajero(empresa, conPagos);
        var panel = await Panel(maestro);
        await Boton(panel, "Cajeros").ClickAsync(new());

        // Local helper that fills the operator form with an empty box id and submits it. The new
        // cashier's row later shows the empty id defaulted to "Caja Principal".
        async Task Crear(string usuario)
        {
            Campo(panel, "Ej: María Pérez").Change("Luis");
            Campo(panel, "Ej: Caja 01").Change("");
            Campo(panel, "Ej: maria_caja1").Change(usuario);
            Campo(panel, "123456").Change("222222");
            await Boton(panel, "OPERADOR").ClickAsync(new());
        }
        var usuario = Unico("Luis_");
        await Crear(usuario);
        // Reusing the username of an existing cashier must be refused with the duplicate message.
        await Crear(conPagos.Username);
        Assert.Equal("Nombre de usuario ya existe, intenta con otro.", Aviso(panel));

        var nuevo = (await Supabase.From<VkUsuarioOperativo>().Where(x => x.Username == usuario.ToLower()).Get()).Models.Single();
        Assert.Equal("Caja Principal", nuevo.IdentificadorCaja);

        await BotonDe(panel, ".vk-op-card", nuevo.Username, "button.vk-btn-edit").ClickAsync(new());
        Campo(panel, "Ej: María Pérez").Change("Luis Pérez");
        await Boton(panel, "ACTUALIZAR OPERADOR").ClickAsync(new());
        // The toggle follows the edit. The re-read row must show the new name and Activo false,
        // and the button must read BLOQUEADO.
        await BotonDe(panel, ".vk-op-card", nuevo.Username, "button.vk-btn-toggle").ClickAsync(new());
        nuevo = (await Supabase.From<VkUsuarioOperativo>().Where(x => x.Id == nuevo.Id).Get()).Models.Single();
        Assert.Equal(("Luis Pérez", false), (nuevo.NombreCajero, nuevo.Activo));
        Assert.Equal("BLOQUEADO", BotonDe(panel, ".vk-op-card", nuevo.Username, "button.vk-btn-toggle").TextContent);

        // The cashier with a recorded payment cannot be deleted; the new one can. This leaves
        // conPagos as the company's only cashier.
        await BotonDe(panel, ".vk-op-card", conPagos.Username, "button.vk-btn-delete").ClickAsync(new());
        await Boton(panel, "SÍ, ELIMINAR").ClickAsync(new());
        Assert.StartsWith("Este cajero ya tiene pagos verificados", Aviso(panel));
        await BotonDe(panel, ".vk-op-card", nuevo.Username, "button.vk-btn-delete").ClickAsync(new());
        await Boton(panel, "SÍ, ELIMINAR").ClickAsync(new());
        Assert.Equal(new[] { conPagos.Id }, (await Supabase.From<VkUsuarioOperativo>().Where(x => x.EmpresaId == empresa.Id).Get()).Models.Select(c => c.Id));
    }

    [Fact]
    public async Task El_maestro_verifica_pagos_en_el_BDV_y_cada_consulta_queda_registrada()
    {
        var maestro = await CrearMaestro();
        var empresa = await CrearEmpresa(maestro);
        var panel = await Panel(maestro);

        // An oversized amount fails with a generic message. The final count of four rows shows
        // this attempt stores no audit row, and neither do the repeat or the blank-reference
        // attempts.
        await Verificar(panel, Pago.Banesco with { Monto = "1500000000000" });
        Assert.Contains("No se pudo completar la verificación", Aviso(panel));
        await Verificar(panel, Pago.Banesco);
        Assert.StartsWith("✓ PAGO VERIFICADO EN BDV", Aviso(panel));
        // A successful check empties the reference field for the next payment.
        Assert.Equal("", Campo(panel, "N° de referencia").GetAttribute("value"));
        await Verificar(panel, Pago.Banesco);
        // The same payment again is reported as already claimed.
        Assert.StartsWith("⚠ PAGO YA RECLAMADO", Aviso(panel));
        // 82.00 differs from the sample's 82.50, so the bank returns no match, which is stored as
        // NO_EXISTE.
        await Verificar(panel, Pago.Mercantil with { Monto = "82.00" });
        Assert.StartsWith("✕ PAGO NO ENCONTRADO", Aviso(panel));
        // A blank reference fails as missing data.
        await Verificar(panel, Pago.Mercantil with { Referencia = " " });
        Assert.StartsWith("✕ FALTAN DATOS", Aviso(panel));
        await Verificar(panel, Pago.Ubii);
        Assert.StartsWith("✕ PAGO NO ENCONTRADO", Aviso(panel));
        // The Ubii sample only matches with the checkbox on. Its stored row has bank 0104 although
        // the form chose 0102, so the checkbox changes the origin bank that is sent.
        await Verificar(panel, Pago.Ubii, ubii: true);
        Assert.StartsWith("✓ PAGO VERIFICADO EN BDV", Aviso(panel));

        var consultas = (await Consultas(empresa)).OrderBy(c => c.FechaHoraConsulta).ToList();
        Assert.Equal(new[] { "APROBADO", "NO_EXISTE", "NO_EXISTE", "APROBADO" }, consultas.Select(c => c.EstadoInterno));
        var primera = consultas[0];
        // The first row holds the master as verifier with no operator id, the receptor as "number
        // (label)", the cedula with its letter, the invariant amount text, code 1000 and HTTP 200.
        Assert.Equal(($"Maestro ({maestro.NombreCompleto})", null, "04121234567 (Principal)", "V12345678", "150.00", 1000, 200),
            (primera.VerificadoPorNombre, primera.OperadorId, primera.TelefonoDestino, primera.CedulaPagador, primera.ImporteTexto, primera.CodigoBdv, primera.EstatusHttp));
        Assert.Equal(("V5555555", "0104", 45m), (consultas[3].CedulaPagador, consultas[3].BancoOrigen, consultas[3].Importe));
    }

    [Fact]
    public async Task El_monitor_resume_el_dia_por_cajero_y_por_telefono_hasta_10_dias_atras()
    {
        var maestro = await CrearMaestro();
        var empresa = await CrearEmpresa(maestro);
        var cajero = await CrearCajero(empresa);
        await RegistrarPagoDeCajero(empresa, cajero);
        var panel = await Panel(maestro);
        await Verificar(panel, Pago.Banesco);
        await Verificar(panel, Pago.Mercantil);
        await Verificar(panel, Pago.Ubii);

        await Boton(panel, "Monitor").ClickAsync(new());
        // Three approved payments today: the cashier's seeded 1200 plus the master's 150 and
        // 82.50, so 1200 + 150 + 82.50 = 1432.50. The Ubii attempt without the checkbox adds
        // nothing to the total.
        Assert.Equal(("3", 1432.50m.ToString("N2")), (panel.Find(".vk-kpi-num").TextContent, panel.Find(".vk-kpi-money").TextContent));
        var texto = panel.Find(".vk-screen").TextContent;
        Assert.Contains($"Maestro ({maestro.NombreCompleto}) (2 pagos)", texto);
        Assert.Contains("Caja 01 (Ana) (1 pagos)", texto);
        Assert.Contains("04121234567 (Principal) (2)", texto);
        // Four log lines: the three approved payments plus the Ubii attempt that returned
        // NO_EXISTE.
        Assert.Equal(4, panel.FindAll(".vk-log-status").Count);

        // Eleven days back is beyond the limit. The date is clamped to ten days back, where there
        // are no records, so the count shows 0.
        await panel.Find("input[type=date]").ChangeAsync(new() { Value = DateTime.Today.AddDays(-11).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) });
        Assert.StartsWith("El límite máximo de consulta histórica es de 10 días atrás", panel.Find(".vk-result-banner.warn").TextContent);
        Assert.Equal(DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), panel.Find("input[type=date]").GetAttribute("value"));
        Assert.Equal("0", panel.Find(".vk-kpi-num").TextContent);

        await Boton(panel, "Hoy").ClickAsync(new());
        Assert.Equal("3", panel.Find(".vk-kpi-num").TextContent);
    }

    [Fact]
    public async Task El_monitor_se_exporta_en_CSV_y_en_reporte_HTML_o_avisa_si_el_dia_esta_vacio()
    {
        var maestro = await CrearMaestro();
        await CrearEmpresa(maestro, "Bodega Exportadora");
        var panel = await Panel(maestro);
        await Boton(panel, "Monitor").ClickAsync(new());
        await panel.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(panel, "Descargar Excel").ClickAsync(new());
        // With no records for the day, the Excel export only warns.
        Assert.Equal("No hay registros en esta fecha para exportar.", panel.Find(".vk-result-banner.warn").TextContent);

        await Boton(panel, "Verificar").ClickAsync(new());
        await Verificar(panel, Pago.Banesco);
        await Boton(panel, "Monitor").ClickAsync(new());
        await panel.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(panel, "Descargar Excel").ClickAsync(new());
        // Reads the newest matching file in Documents/ValnoRio_Reportes: a header line plus one
        // data row.
        var filas = File.ReadAllLines(UltimoReporte("ValnoRio_Cierre_*.csv"));
        Assert.Equal(2, filas.Length);
        // A semicolon-separated row ending with verifier, receptor, reference, amount text,
        // cedula, payer phone, bank name and state.
        Assert.EndsWith($";Maestro ({maestro.NombreCompleto});04121234567 (Principal);000123456;150.00;V12345678;04141234567;Banesco;APROBADO", filas[1]);

        await panel.Find("button.vk-btn-export").ClickAsync(new());
        await Boton(panel, "Generar Reporte").ClickAsync(new());
        var reporte = File.ReadAllText(UltimoReporte("ValnoRio_Reporte_*.html"));
        Assert.Contains("<h1>Bodega Exportadora</h1>", reporte);
        // The amount appears formatted with N2 in the current culture.
        Assert.Contains($"Bs. {150m:N2}", reporte);
    }
}

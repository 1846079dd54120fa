/*
 * Renders a cashier screen where an operator enters the details of a mobile payment, checks it
 * against the bank through BdvConciliacionService, and reviews and exports the payments they
 * approved today. On initialization it sends the user to the root unless AppState holds both an
 * operator and a company id. It then loads the company, its receiver phones and today's approved
 * audit rows from Supabase. VerificarPagoEnCaja validates the form, confirms the operator is still
 * active and stops on a payment already approved for the same company, bank, reference and date.
 * Otherwise it calls the bank, and it writes an audit row for duplicates and for every bank
 * answer. The render tree reads the private fields these handlers set, and after an approval the
 * day list is reloaded so the counter, total and history update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Supabase;
using System.Globalization;
using ValnoRio.Models;
using ValnoRio.Services;

namespace ValnoRio.Components.Pages.Cajero;

/// <summary>
/// Routable component whose UI is built directly with a RenderTreeBuilder. All UI state lives in
/// the private fields below, each event handler mutates them, and Blazor re-renders after the
/// handler completes.
/// </summary>
[Route("/cajero/verificador")]
public class VerificadorCaja : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ReporteExportService ExportService { get; set; } = default!;
    [Inject] private BdvConciliacionService BdvService { get; set; } = default!;
    /// <summary>
    /// Supplies the operator id, company id, cashier name and till identifier used in queries,
    /// headers, export titles and audit rows; CerrarSesion is called on logout and when the
    /// operator is found inactive.
    /// </summary>
    [Inject] private AppStateService AppState { get; set; } = default!;
    [Inject] private Supabase.Client SupabaseClient { get; set; } = default!;

    /// <summary>
    /// Shown in the header until OnInitializedAsync replaces it with the company's RazonSocial, or
    /// with "Sin Empresa" when the lookup finds no row.
    /// </summary>
    private string NombreEmpresa = "Cargando...";
    /// <summary>
    /// Receiver phones of the company. They fill the receiver select, and when there is more than
    /// one the select gets the vk-input-multi highlight class.
    /// </summary>
    private List<TelefonoReceptorItem> ReceptoresEmpresa = new();
    /// <summary>
    /// Numero of the chosen receiver, defaulting to the first receiver. An empty value makes
    /// validation fail, which is what happens when the company has no receivers.
    /// </summary>
    private string TelefonoDestinoSeleccionado = "";
    /// <summary>
    /// Today's approved rows for this operator; the single source for the counter, the total, the
    /// history list and both exports.
    /// </summary>
    private List<VkAuditoriaConsulta> MisPagosAprobadosHoy = new();
    /// <summary>
    /// "FORM" shows the verification form; any other value (the tabs set "HISTORIAL") shows the
    /// day's closing list.
    /// </summary>
    private string VistaActual = "FORM";
    /// <summary>
    /// Warning shown in the history view when an export is requested with no rows; cleared on every
    /// tab switch, menu toggle and export attempt.
    /// </summary>
    private string AvisoExportacion = "";
    private bool MostrarMenuExportar = false;

    /// <summary>
    /// Prefix letter of the payer id, one of the V, E or J options. It is joined to the trimmed
    /// number with no separator, e.g. "V" and " 12345678 " give "V12345678".
    /// </summary>
    private string LetraCedula = "V";
    private string NumeroCedula = "";
    private string TelefonoPagador = "";
    /// <summary>
    /// Initially selected bank code; the selectable codes come from BancosVenezuela.ListaCompleta.
    /// </summary>
    private string BancoOrigen = "0102";
    private string Referencia = "";
    /// <summary>
    /// Null until the cashier types an amount; validation requires a value and rejects zero or
    /// negatives.
    /// </summary>
    private decimal? Monto;
    /// <summary>
    /// Reset to today after each approval. It is sent to the bank as a DateTime but stored and
    /// matched in audit rows as a yyyy-MM-dd string.
    /// </summary>
    private DateTime FechaPago = DateTime.Today;

    // === CONTROL PARA PAGO MÓVIL DE UBII ===
    private const string UbiiRif = "J407586980";
    private const string UbiiTelefono = "04142698301";
    private const string UbiiBanco = "0104";
    /// <summary>
    /// When checked, the Ubii* constants replace the payer id, payer phone and bank code sent to
    /// the bank. The constant bank code is also used in the duplicate search and stored in the
    /// audit row, while the audit still records the id and phone the cashier typed.
    /// </summary>
    private bool EsPagoUbii = false;

    /// <summary>
    /// True while a verification is in flight; it disables the verify button and switches its text.
    /// </summary>
    private bool Consultando = false;
    /// <summary>
    /// Empty hides the result box. "APROBADO" renders green and "DUPLICADO" amber; anything else
    /// renders red, with "ERROR" headed as missing data and every other value headed as payment not
    /// found.
    /// </summary>
    private string EstadoResultado = "";
    private string MensajeResultado = "";

    /// <summary>
    /// Null when the company lookup returns no row; verification then reports an error and the
    /// export handlers return without doing anything.
    /// </summary>
    private VkEmpresa? EmpresaAsignada;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match frames between renders.
    /// Inside the foreach loops the same numbers repeat for each item, which the renderer accepts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vk-cajero-screen");

        // Encabezado de la caja
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "vk-cajero-header");
        builder.OpenElement(4, "div");
        builder.AddMarkupContent(5, "<div style=\"display:flex; align-items:center; gap:6px;\"><img src=\"images/logo-cyrolin.png\" style=\"height: 20px; border-radius: 5px;\" onerror=\"this.style.display='none'\">\n<span class=\"vk-badge\">VALNORIO • CAJERO</span></div>");
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "vk-caja-title");
        builder.AddContent(8, AppState.IdentificadorCaja);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "vk-cajero-meta");
        builder.OpenElement(11, "span");
        builder.AddMarkupContent(12, "👤 ");
        builder.AddContent(13, AppState.NombreCajero);
        builder.CloseElement();
        builder.AddMarkupContent(14, " • ");
        builder.OpenElement(15, "strong");
        builder.AddAttribute(16, "style", "color:#00E676;");
        builder.AddMarkupContent(17, "🏢 ");
        builder.AddContent(18, NombreEmpresa);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "vk-btn-salir");
        // Salir ends the session through CerrarTurno, without any confirmation step.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarTurno));
        builder.AddContent(22, "Salir");
        builder.CloseElement();
        builder.CloseElement();

        // Resumen del turno
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "vk-shift-bar");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "vk-shift-item");
        builder.AddMarkupContent(27, "<span class=\"vk-shift-label\">Verificados Hoy</span>");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "vk-shift-count");
        // Counter and total are recomputed from MisPagosAprobadosHoy on every render, so they
        // follow each reload of that list.
        builder.AddContent(30, MisPagosAprobadosHoy.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "<div class=\"vk-shift-divider\"></div>");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "vk-shift-item");
        builder.AddMarkupContent(34, "<span class=\"vk-shift-label\">Total Caja (Bs.)</span>");
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "vk-shift-total");
        // Total formats with N2 in the current culture. For example, rows of 150.5 and 49.5 sum to
        // 200 and show as 200.00 with that culture's separators.
        builder.AddContent(37, MisPagosAprobadosHoy.Sum(x => x.Importe).ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Pestañas
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "vk-tabs");
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "class", "vk-tab " + (VistaActual == "FORM" ? "active" : ""));
        // Tab clicks go through CambiarVista so the export menu and notice reset when the view
        // changes.
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarVista("FORM")));
        builder.AddMarkupContent(43, "VERIFICAR PAGO");
        builder.CloseElement();
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "vk-tab " + (VistaActual == "HISTORIAL" ? "active" : ""));
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarVista("HISTORIAL")));
        builder.AddMarkupContent(47, "MI CIERRE DE HOY (");
        builder.AddContent(48, MisPagosAprobadosHoy.Count);
        builder.AddMarkupContent(49, ")");
        builder.CloseElement();
        builder.CloseElement();

        if (VistaActual == "FORM")
        {
            // The result box appears only after a verification attempt has set EstadoResultado;
            // VerificarPagoEnCaja clears it at the start of each bank check.
            if (!string.IsNullOrEmpty(EstadoResultado))
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "vk-result-box " + (EstadoResultado == "APROBADO" ? "success" : EstadoResultado == "DUPLICADO" ? "warning" : "danger"));
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "vk-result-header");
                builder.AddContent(54, EstadoResultado == "APROBADO" ? "✓ PAGO MÓVIL VERIFICADO"
                    : EstadoResultado == "DUPLICADO" ? "⚠ ALERTA: PAGO YA RECLAMADO"
                    : EstadoResultado == "ERROR" ? "✕ FALTAN DATOS"
                    : "✕ PAGO NO ENCONTRADO");
                builder.CloseElement();
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "vk-result-body");
                builder.AddContent(57, MensajeResultado);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "vk-card");

            // Teléfono receptor
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "vk-field");
            builder.AddMarkupContent(62, "<label>Teléfono Receptor (A cuál número pagó el cliente)</label>");
            builder.OpenElement(63, "select");
            builder.AddAttribute(64, "class", "vk-input " + (ReceptoresEmpresa.Count > 1 ? "vk-input-multi" : ""));
            // These three calls are the hand-written form of @bind. The value attribute is
            // formatted from the field, onchange writes the new text back, and
            // SetUpdatesAttributeName tells the renderer the browser updates "value" itself.
            // Fields therefore change on the change event, not on every keystroke.
            builder.AddAttribute(65, "value", BindConverter.FormatValue(TelefonoDestinoSeleccionado));
            builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => TelefonoDestinoSeleccionado = valor, TelefonoDestinoSeleccionado));
            builder.SetUpdatesAttributeName("value");
            // One option per receiver. The option value is the raw Numero that gets bound and sent
            // to the bank, while the visible label is TextoVisible.
            foreach (var receptor in ReceptoresEmpresa)
            {
                builder.OpenElement(67, "option");
                builder.AddAttribute(68, "value", receptor.Numero);
                builder.AddMarkupContent(69, "📱 ");
                builder.AddContent(70, receptor.TextoVisible);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Cédula
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "vk-row");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "vk-col-3");
            builder.AddMarkupContent(75, "<label>Tipo</label>");
            builder.OpenElement(76, "select");
            builder.AddAttribute(77, "class", "vk-input");
            builder.AddAttribute(78, "value", BindConverter.FormatValue(LetraCedula));
            builder.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => LetraCedula = valor, LetraCedula));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(80, "option");
            builder.AddAttribute(81, "value", "V");
            builder.AddContent(82, "V");
            builder.CloseElement();
            builder.OpenElement(83, "option");
            builder.AddAttribute(84, "value", "E");
            builder.AddContent(85, "E");
            builder.CloseElement();
            builder.OpenElement(86, "option");
            builder.AddAttribute(87, "value", "J");
            builder.AddContent(88, "J");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "vk-col-9");
            builder.AddMarkupContent(91, "<label>Cédula del Pagador</label>");
            builder.OpenElement(92, "input");
            builder.AddAttribute(93, "type", "tel");
            builder.AddAttribute(94, "placeholder", "Ej: 12345678");
            builder.AddAttribute(95, "class", "vk-input");
            builder.AddAttribute(96, "value", BindConverter.FormatValue(NumeroCedula));
            builder.AddAttribute(97, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => NumeroCedula = valor, NumeroCedula));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Teléfono pagador y banco
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "vk-row");
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "vk-col-6");
            builder.AddMarkupContent(102, "<label>Teléfono Pagador (11 díg.)</label>");
            builder.OpenElement(103, "input");
            builder.AddAttribute(104, "type", "tel");
            // maxlength 11 matches the exact length required by the check in VerificarPagoEnCaja.
            builder.AddAttribute(105, "maxlength", "11");
            builder.AddAttribute(106, "placeholder", "04XX1234567");
            builder.AddAttribute(107, "class", "vk-input");
            builder.AddAttribute(108, "value", BindConverter.FormatValue(TelefonoPagador));
            builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => TelefonoPagador = valor, TelefonoPagador));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "vk-col-6");
            builder.AddMarkupContent(112, "<label>Banco Origen</label>");
            builder.OpenElement(113, "select");
            builder.AddAttribute(114, "class", "vk-input");
            builder.AddAttribute(115, "value", BindConverter.FormatValue(BancoOrigen));
            builder.AddAttribute(116, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => BancoOrigen = valor, BancoOrigen));
            builder.SetUpdatesAttributeName("value");
            // Options display "code - name" but bind only the code, which is what the bank query
            // and the audit row receive.
            foreach (var banco in BancosVenezuela.ListaCompleta)
            {
                builder.OpenElement(117, "option");
                builder.AddAttribute(118, "value", banco.Codigo);
                builder.AddContent(119, banco.Codigo);
                builder.AddContent(120, " - ");
                builder.AddContent(121, banco.Nombre);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Referencia y monto
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "vk-row");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "vk-col-6");
            builder.AddMarkupContent(126, "<label>Referencia</label>");
            builder.OpenElement(127, "input");
            builder.AddAttribute(128, "type", "tel");
            builder.AddAttribute(129, "placeholder", "N° de referencia");
            builder.AddAttribute(130, "class", "vk-input vk-highlight");
            builder.AddAttribute(131, "value", BindConverter.FormatValue(Referencia));
            builder.AddAttribute(132, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => Referencia = valor, Referencia));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "vk-col-6");
            builder.AddMarkupContent(135, "<label>Monto Exacto (Bs.)</label>");
            builder.OpenElement(136, "input");
            builder.AddAttribute(137, "type", "number");
            builder.AddAttribute(138, "step", "0.01");
            builder.AddAttribute(139, "placeholder", "0.00");
            builder.AddAttribute(140, "class", "vk-input vk-highlight");
            // Invariant culture matches the dot decimal separator that number inputs use, so
            // "12.50" parses as 12.50 whatever the process culture is.
            builder.AddAttribute(141, "value", BindConverter.FormatValue(Monto, CultureInfo.InvariantCulture));
            builder.AddAttribute(142, "onchange", EventCallback.Factory.CreateBinder(this, (decimal? valor) => Monto = valor, Monto, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Fecha y casilla Ubii
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "vk-row");
            builder.AddAttribute(145, "style", "align-items: stretch;");
            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "vk-col-5");
            builder.AddMarkupContent(148, "<label>Fecha del Pago</label>");
            builder.OpenElement(149, "input");
            builder.AddAttribute(150, "type", "date");
            // Inline script that opens the native date picker on click; try/catch suppresses the
            // error where showPicker is unavailable or refused.
            builder.AddAttribute(151, "onclick", "try{this.showPicker()}catch(e){}");
            builder.AddAttribute(152, "class", "vk-input");
            // yyyy-MM-dd is the format date inputs exchange, so the same pattern is used for both
            // formatting and parsing.
            builder.AddAttribute(153, "value", BindConverter.FormatValue(FechaPago, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime valor) => FechaPago = valor, FechaPago, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "vk-col-7");
            builder.AddAttribute(157, "style", "display:flex; flex-direction:column; justify-content:flex-end;");
            builder.OpenElement(158, "label");
            builder.AddAttribute(159, "class", "vk-ubii-box " + (EsPagoUbii ? "checked" : ""));
            builder.OpenElement(160, "input");
            builder.AddAttribute(161, "type", "checkbox");
            builder.AddAttribute(162, "class", "vk-ubii-check");
            // Same bind pattern as the text fields, but on the "checked" attribute so the checkbox
            // state maps to EsPagoUbii.
            builder.AddAttribute(163, "checked", BindConverter.FormatValue(EsPagoUbii));
            builder.AddAttribute(164, "onchange", EventCallback.Factory.CreateBinder(this, (bool valor) => EsPagoUbii = valor, EsPagoUbii));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(165, "<span>Marcar si el pago móvil es de Ubii</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(166, "button");
            builder.AddAttribute(167, "class", "vk-btn-verify");
            builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerificarPagoEnCaja));
            // Blazor omits a boolean attribute when false, so the button is clickable only while
            // no verification is running.
            builder.AddAttribute(169, "disabled", Consultando);
            builder.AddContent(170, Consultando ? "VERIFICANDO EN BDV..." : "VERIFICAR PAGO MÓVIL");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "vk-card");
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "style", "display:flex; justify-content:space-between; align-items:center; margin-bottom:12px;");
            builder.AddMarkupContent(175, "<h4 style=\"margin:0; color:#00E676;\">Mi Cierre de Hoy</h4>");
            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "vk-dropdown-wrap");
            builder.OpenElement(178, "button");
            builder.AddAttribute(179, "class", "vk-btn-export");
            // Toggling the menu also clears any earlier export notice, so the warning never stays
            // next to a freshly opened menu.
            builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                AvisoExportacion = string.Empty;
                MostrarMenuExportar = !MostrarMenuExportar;
            }));
            builder.AddMarkupContent(181, "📥 Exportar ▾");
            builder.CloseElement();
            if (MostrarMenuExportar)
            {
                builder.OpenElement(182, "div");
                builder.AddAttribute(183, "class", "vk-dropdown-menu");
                builder.OpenElement(184, "button");
                builder.AddAttribute(185, "class", "vk-dropdown-item");
                builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportarMiCierreCsv));
                builder.AddMarkupContent(187, "📊 Descargar Excel (.CSV)");
                builder.CloseElement();
                builder.OpenElement(188, "button");
                builder.AddAttribute(189, "class", "vk-dropdown-item");
                builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportarMiCierrePdf));
                builder.AddMarkupContent(191, "📄 Generar Reporte (.PDF)");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(AvisoExportacion))
            {
                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "class", "vk-result-box warning");
                builder.AddAttribute(194, "style", "padding:8px 10px; font-size:12px; margin-bottom:10px;");
                builder.AddContent(195, AvisoExportacion);
                builder.CloseElement();
            }

            // Empty-state text; in that case the loop below renders no rows.
            if (!MisPagosAprobadosHoy.Any())
            {
                builder.AddMarkupContent(196, "<p style=\"color:#64748B; font-size:13px;\">Aún no has verificado pagos móviles en este turno.</p>");
            }

            // Newest verification first, ordered by FechaHoraConsulta.
            foreach (var pago in MisPagosAprobadosHoy.OrderByDescending(x => x.FechaHoraConsulta))
            {
                builder.OpenElement(197, "div");
                builder.AddAttribute(198, "class", "vk-history-item");
                builder.OpenElement(199, "div");
                builder.OpenElement(200, "strong");
                builder.AddContent(201, "Ref: ");
                builder.AddContent(202, pago.Referencia);
                builder.CloseElement();
                builder.OpenElement(203, "div");
                builder.AddAttribute(204, "style", "font-size:11px; color:#94A3B8;");
                builder.AddContent(205, "Pagador: ");
                builder.AddContent(206, pago.CedulaPagador);
                builder.AddMarkupContent(207, " • ");
                // The stored bank code is shown as a short bank name.
                builder.AddContent(208, BancosVenezuela.ObtenerNombreCorto(pago.BancoOrigen));
                builder.CloseElement();
                // The receptor line is skipped for rows saved without a destination.
                if (!string.IsNullOrWhiteSpace(pago.TelefonoDestino))
                {
                    builder.OpenElement(209, "div");
                    builder.AddAttribute(210, "style", "font-size:11px; color:#64748B;");
                    builder.AddMarkupContent(211, "📱 Receptor: ");
                    builder.AddContent(212, pago.TelefonoDestino);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "style", "text-align:right;");
                builder.OpenElement(215, "strong");
                builder.AddAttribute(216, "style", "color:#00E676;");
                builder.AddContent(217, "Bs. ");
                builder.AddContent(218, pago.Importe.ToString("N2"));
                builder.CloseElement();
                builder.OpenElement(219, "div");
                builder.AddAttribute(220, "style", "font-size:10px; color:#64748B;");
                // The stored UTC time is converted to local time and shown in 12-hour form, e.g.
                // 03:45 PM.
                builder.AddContent(221, pago.FechaHoraConsulta.ToLocalTime().ToString("hh:mm tt"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        // The style block is emitted after the root div on every render. Its selectors are global,
        // so the bare label rule affects every label on the page.
        builder.AddMarkupContent(222, EstilosCss);
    }

    private const string EstilosCss = """
<style>
    .vk-cajero-screen { background: #070A0E; color: #F8FAFC; min-height: 100vh; padding: 14px; font-family: system-ui, sans-serif; }
    .vk-cajero-header { display: flex; justify-content: space-between; align-items: flex-start; background: #111722; padding: 12px 14px; border-radius: 12px; border-bottom: 2px solid #00E676; margin-bottom: 12px; }
    .vk-badge { font-size: 10px; font-weight: 800; color: #00E676; letter-spacing: 1.2px; }
    .vk-caja-title { margin: 4px 0; font-size: 19px; font-weight: 900; color: #FFFFFF; }
    .vk-cajero-meta { font-size: 12px; color: #94A3B8; }
    .vk-btn-salir { background: #1E293B; color: #F87171; border: none; padding: 8px 14px; border-radius: 8px; font-weight: 800; font-size: 12px; }
    .vk-shift-bar { display: flex; background: #111722; border: 1px solid #1E293B; border-left: 4px solid #00E676; border-radius: 12px; padding: 12px; margin-bottom: 14px; align-items: center; }
    .vk-shift-item { flex: 1; text-align: center; }
    .vk-shift-divider { width: 1px; height: 32px; background: #1E293B; }
    .vk-shift-label { display: block; font-size: 11px; color: #94A3B8; margin-bottom: 2px; }
    .vk-shift-count { font-size: 18px; font-weight: 900; color: #FFFFFF; }
    .vk-shift-total { font-size: 18px; font-weight: 900; color: #00E676; }
    .vk-tabs { display: flex; gap: 8px; margin-bottom: 14px; }
    .vk-tab { flex: 1; background: #111722; color: #94A3B8; border: 1px solid #1E293B; padding: 10px; border-radius: 10px; font-weight: 800; font-size: 12px; }
    .vk-tab.active { background: #00E676; color: #05080B; border-color: #00E676; }
    .vk-card { background: #111722; border: 1px solid #1E293B; border-radius: 14px; padding: 16px; }
    .vk-row { display: flex; gap: 8px; margin-bottom: 12px; }
    .vk-col-3 { flex: 0 0 24%; } .vk-col-6 { flex: 1; } .vk-col-9 { flex: 1; }
    .vk-field { margin-bottom: 12px; }
    label { display: block; font-size: 11px; color: #94A3B8; margin-bottom: 4px; font-weight: 600; }
    .vk-input { width: 100%; background: #070A0E; border: 1px solid #26334D; color: #FFFFFF; padding: 12px; border-radius: 8px; font-size: 15px; box-sizing: border-box; }
    .vk-input-multi { border-color: #00E676 !important; color: #00E676 !important; font-weight: 700; }
    .vk-highlight { color: #00E676; font-weight: 800; }
    .vk-btn-verify { width: 100%; background: #00E676; color: #05080B; font-weight: 900; font-size: 15px; padding: 15px; border: none; border-radius: 10px; margin-top: 6px; }
    .vk-result-box { padding: 14px; border-radius: 10px; margin-bottom: 14px; }
    .vk-result-box.success { background: rgba(0,230,118,0.15); border: 1px solid #00E676; color: #00E676; }
    .vk-result-box.warning { background: rgba(245,158,11,0.15); border: 1px solid #F59E0B; color: #FBBF24; }
    .vk-result-box.danger { background: rgba(239,68,68,0.15); border: 1px solid #EF4444; color: #F87171; }
    .vk-result-header { font-weight: 900; font-size: 14px; margin-bottom: 4px; }
    .vk-result-body { font-size: 13px; }
    .vk-history-item { display: flex; justify-content: space-between; padding: 10px 0; border-bottom: 1px solid #1E293B; font-size: 13px; }
    .vk-dropdown-wrap { position: relative; }
    .vk-btn-export { background: rgba(0,230,118,0.15); border: 1px solid #00E676; color: #00E676; padding: 6px 12px; border-radius: 8px; font-size: 11px; font-weight: 800; }
    .vk-dropdown-menu { position: absolute; right: 0; top: 34px; background: #070A0E; border: 1px solid #00E676; border-radius: 10px; width: 210px; z-index: 50; box-shadow: 0 8px 20px rgba(0,0,0,0.7); overflow: hidden; }
    .vk-dropdown-item { width: 100%; background: transparent; border: none; border-bottom: 1px solid #1E293B; color: #F8FAFC; padding: 12px 14px; text-align: left; font-size: 12px; font-weight: 700; display: block; }
    .vk-col-5 { flex: 0 0 42%; }
    .vk-col-7 { flex: 1; }
    .vk-ubii-box { display: flex !important; align-items: center; gap: 8px; background: #070A0E; border: 1px solid #26334D; border-radius: 8px; padding: 8px 10px; margin-bottom: 0 !important; cursor: pointer; min-height: 36px; box-sizing: border-box; color: #CBD5E1; font-size: 11px !important; line-height: 1.25; }
    .vk-ubii-box.checked { border-color: #00E676; background: rgba(0,230,118,0.10); color: #00E676; }
    .vk-ubii-check { width: 16px; height: 16px; accent-color: #00E676; flex-shrink: 0; margin: 0; cursor: pointer; }
</style>
""";

    protected override async Task OnInitializedAsync()
    {
        // Without both ids no query can be scoped, so nothing is loaded and the user is sent back
        // to the root.
        if (AppState.OperadorId == null || AppState.EmpresaOperadorId == null)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        // Company lookup by id; FirstOrDefault below turns zero rows into a null EmpresaAsignada
        // rather than an exception.
        var empResponse = await SupabaseClient.From<VkEmpresa>()
            .Where(x => x.Id == AppState.EmpresaOperadorId!.Value)
            .Get();

        EmpresaAsignada = empResponse.Models.FirstOrDefault();

        NombreEmpresa = EmpresaAsignada?.RazonSocial ?? "Sin Empresa";

        // Cargar los receptores registrados de la empresa
        ReceptoresEmpresa = EmpresaAsignada?.ObtenerReceptores() ?? new List<TelefonoReceptorItem>();
        // Preselects the first receiver, or leaves the selection empty when the company has none.
        TelefonoDestinoSeleccionado = ReceptoresEmpresa.FirstOrDefault()?.Numero ?? "";

        // Awaited so the counter, total and history hold today's data once initialization
        // completes.
        await CargarMiCierreDeHoy();
    }

    /// <summary>
    /// Besides switching views, it closes the export menu and clears the export notice so neither
    /// carries over between tabs.
    /// </summary>
    private void CambiarVista(string vista)
    {
        VistaActual = vista;
        MostrarMenuExportar = false;
        AvisoExportacion = "";
    }

    private async Task CargarMiCierreDeHoy()
    {
        // Búsqueda exacta de los pagos aprobados por este operador y filtrado por timezone local
        var response = await SupabaseClient.From<VkAuditoriaConsulta>()
            .Where(x => x.OperadorId == AppState.OperadorId && x.EstadoInterno == "APROBADO")
            .Get();

        MisPagosAprobadosHoy = response.Models
            .Where(x => x.FechaHoraConsulta.ToLocalTime().Date == DateTime.Today)
            .ToList();
    }

    // === Botones PDF y CSV ===
    private async Task ExportarMiCierreCsv() 
    {
        // The menu is closed and the notice cleared first, so an earlier warning never sits beside
        // a new attempt. With no company the method returns silently, and with no rows it shows
        // the notice instead of calling the service.
        MostrarMenuExportar = false;
        AvisoExportacion = "";
        if (EmpresaAsignada == null) return;

        if (!MisPagosAprobadosHoy.Any())
        {
            AvisoExportacion = "Aún no tienes pagos aprobados hoy para exportar.";
            return;
        }

        // The report title uses the same "till (cashier)" text as the VerificadoPorNombre column
        // of the audit rows.
        await ExportService.ExportarCsvAsync(EmpresaAsignada.RazonSocial, $"Cierre {AppState.IdentificadorCaja} ({AppState.NombreCajero})", MisPagosAprobadosHoy);
    }

    private async Task ExportarMiCierrePdf() 
    {
        MostrarMenuExportar = false;
        AvisoExportacion = "";
        if (EmpresaAsignada == null) return;

        if (!MisPagosAprobadosHoy.Any())
        {
            AvisoExportacion = "Aún no tienes pagos aprobados hoy para exportar.";
            return;
        }

        // Same guards as the CSV export; the PDF additionally receives the company's Rif.
        await ExportService.ExportarPdfAsync(EmpresaAsignada.RazonSocial, EmpresaAsignada.Rif, $"Cierre {AppState.IdentificadorCaja} ({AppState.NombreCajero})", MisPagosAprobadosHoy);
    }

    /// <summary>
    /// Runs one verification: input checks, an operator-active check, a duplicate search, the bank
    /// call and an audit insert, in that order. Each early exit leaves the form values as typed so
    /// the cashier can correct them.
    /// </summary>
    private async Task VerificarPagoEnCaja()
    {
        if (EmpresaAsignada == null)
        {
            EstadoResultado = "ERROR";
            MensajeResultado = "No se pudo cargar la empresa asignada. Sal y vuelve a ingresar.";
            return;
        }

        // Checks run on the raw fields. The payer phone must be exactly 11 characters before
        // trimming, e.g. "04121234567" passes and "4121234567" fails.
        if (string.IsNullOrWhiteSpace(TelefonoDestinoSeleccionado) ||
            string.IsNullOrWhiteSpace(NumeroCedula) ||
            TelefonoPagador.Length != 11 ||
            string.IsNullOrWhiteSpace(Referencia) ||
            !Monto.HasValue || Monto <= 0)
        {
            EstadoResultado = "ERROR";
            MensajeResultado = "Selecciona el teléfono receptor y completa cédula, teléfono del pagador (11 dígitos), referencia y monto.";
            return;
        }

        // StateHasChanged runs before the first await so the disabled button and "VERIFICANDO"
        // text appear while the queries run.
        Consultando = true;
        EstadoResultado = "";
        StateHasChanged();

        try
        {
            // 1. Validar Bloqueo Administrativo (SOBERANO)
            var usrResponse = await SupabaseClient.From<VkUsuarioOperativo>()
                .Where(x => x.Id == AppState.OperadorId)
                .Get();

            // The operator row is re-read on each verification. A missing or inactive operator is
            // logged out and redirected before any bank call or audit insert, and finally still
            // resets Consultando.
            var usrDb = usrResponse.Models.FirstOrDefault();
            if (usrDb == null || !usrDb.Activo)
            {
                AppState.CerrarSesion();
                Nav.NavigateTo("/", forceLoad: false);
                return;
            }

            // The invariant yyyy-MM-dd string matches the FechaPago values stored in audit rows,
            // which the duplicate search compares exactly.
            string fechaStr = FechaPago.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string cedulaOriginal = $"{LetraCedula}{NumeroCedula.Trim()}";
            string telefonoOriginal = TelefonoPagador.Trim();

            // === DECISIÓN SOBERANA POR CHECKBOX UBII ===
            string cedulaConsulta = EsPagoUbii ? UbiiRif : cedulaOriginal;
            string telefonoConsulta = EsPagoUbii ? UbiiTelefono : telefonoOriginal;
            string bancoConsulta = EsPagoUbii ? UbiiBanco : BancoOrigen;

            // 2. Análisis Anti-Fraude / Duplicado de Cajero
            var dupResponse = await SupabaseClient.From<VkAuditoriaConsulta>()
                .Where(x => x.EmpresaId == EmpresaAsignada.Id &&
                            x.BancoOrigen == bancoConsulta &&
                            x.Referencia == Referencia.Trim() &&
                            x.FechaPago == fechaStr &&
                            x.EstadoInterno == "APROBADO")
                .Get();

            var logExistente = dupResponse.Models.FirstOrDefault();

            if (logExistente != null)
            {
                EstadoResultado = "DUPLICADO";
                // The message names who verified the payment and at what local time. The duplicate
                // is then logged with the typed amount formatted as "0.00", the service's
                // CodigoPagoEncontrado code and status 200, and the bank is not called.
                MensajeResultado = $"Este pago ya fue verificado por {logExistente.VerificadoPorNombre} a las {logExistente.FechaHoraConsulta.ToLocalTime():hh:mm tt}.";

                // GUARDAR AUDITORÍA ORGÁNICA DUPLICADO
                await GuardarLogAuditoria(fechaStr, cedulaOriginal, telefonoOriginal, bancoConsulta, Monto!.Value.ToString("0.00", CultureInfo.InvariantCulture), BdvConciliacionService.CodigoPagoEncontrado, MensajeResultado, 200, "DUPLICADO");
                return;
            }

            // 3. Ejecutar Conciliación BDV Real
            var (exitoBdv, estadoInterno, codBdv, msgBdv, httpStatus, importeTxt) = await BdvService.ConsultarPagoBdvAsync(
                EmpresaAsignada.BdvApiKey,
                TelefonoDestinoSeleccionado,
                cedulaConsulta,
                telefonoConsulta,
                Referencia,
                FechaPago,
                Monto.Value,
                bancoConsulta,
                EmpresaAsignada.ModoProduccion);

            // Blindaje preventivo contra el estado hardcodeado erroneo "ERROR_CONTRATO"
            EstadoResultado = estadoInterno == "ERROR_CONTRATO" ? "ERROR" : estadoInterno;
            // The bank message is shown as returned. The line above maps "ERROR_CONTRATO" to
            // "ERROR", which renders under the missing-data header, while the audit insert below
            // stores the status exactly as the service returned it.
            MensajeResultado = msgBdv;

            // 4. Registrar Log de la consulta con el estado original devuelto por BDV
            await GuardarLogAuditoria(fechaStr, cedulaOriginal, telefonoOriginal, bancoConsulta, importeTxt, codBdv, msgBdv, httpStatus, estadoInterno);

            // Only a successful bank result clears the form. Receiver, id letter and bank stay
            // selected for the next payment, and reloading the day list updates the counter and
            // total. Failed results keep the typed values.
            if (exitoBdv)
            {
                // Limpiar formulario para el siguiente pago del cajero
                NumeroCedula = "";
                TelefonoPagador = "";
                Referencia = "";
                Monto = null;
                FechaPago = DateTime.Today;
                EsPagoUbii = false; 
                await CargarMiCierreDeHoy();
            }
        }
        catch (Exception ex)
        {
            // An exception at any step, including the audit insert after the bank has answered,
            // replaces the shown result with ERROR and the exception message; finally re-enables
            // the button in every case.
            EstadoResultado = "ERROR";
            MensajeResultado = "No se pudo completar la verificación: " + ex.Message;
        }
        finally { Consultando = false; }
    }

    /// <summary>
    /// Builds one audit row and inserts it. Referencia, Monto and the selected receiver are read
    /// from the fields, so it has to run before the form is cleared, as VerificarPagoEnCaja does.
    /// EmpresaAsignada must be non-null, which the caller checks first.
    /// </summary>
    private async Task GuardarLogAuditoria(string fechaStr, string cedulaOriginal, string telefonoOriginal, string bancoRegistrado, string importeTxt, int? codBdv, string msgBdv, int httpStatus, string estadoInt)
    {
        // Mapear el número seleccionado a la etiqueta real de la empresa (ej: Múltiples 2)
        var itemReceptor = ReceptoresEmpresa.FirstOrDefault(x => x.Numero == TelefonoDestinoSeleccionado);

        // TelefonoDestino stores the receiver's TextoCortoAuditoria when the selected number
        // matches a receiver, otherwise the raw number. Importe is the typed amount (0 when null),
        // while ImporteTexto is the text passed in, which for bank results is what the service
        // returned.
        var logConsulta = new VkAuditoriaConsulta
        {
            EmpresaId = EmpresaAsignada!.Id,
            OperadorId = AppState.OperadorId,
            VerificadoPorNombre = $"{AppState.IdentificadorCaja} ({AppState.NombreCajero})",
            FechaHoraConsulta = DateTime.UtcNow,

            TelefonoDestino = itemReceptor?.TextoCortoAuditoria ?? TelefonoDestinoSeleccionado,
            CedulaPagador = cedulaOriginal,
            TelefonoPagador = telefonoOriginal,
            Referencia = Referencia.Trim(),
            FechaPago = fechaStr,
            Importe = Monto.GetValueOrDefault(),

            ImporteTexto = importeTxt,
            BancoOrigen = bancoRegistrado,
            CodigoBdv = codBdv,
            MensajeBdv = msgBdv,
            EstatusHttp = httpStatus,
            EstadoInterno = estadoInt
        };

        // One row per call; a failed insert surfaces as an exception to the caller's catch.
        await SupabaseClient.From<VkAuditoriaConsulta>().Insert(logConsulta);
    }

    /// <summary>
    /// Ends the session through AppState and returns to the root without a full page reload.
    /// </summary>
    private void CerrarTurno()
    {
        AppState.CerrarSesion();
        Nav.NavigateTo("/", forceLoad: false);
    }
}

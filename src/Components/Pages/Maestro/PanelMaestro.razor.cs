/*
 * Renders the master user's control panel by building the Blazor render tree by hand, and handles
 * every action on it, keeping all state in private fields of one component. Initialization loads
 * the logged-in master's companies from Supabase and picks the active one: the company remembered
 * in AppState, otherwise the first. It then loads that company's cashiers and audit rows, and
 * later handlers re-run the same loaders whenever the active company, the monitor date or the
 * stored data changes. When no company exists, or a create or edit was started, the company form
 * replaces the body; otherwise four tabs show payment verification, a dated monitor with export,
 * cashier management and company management. Verification looks for an approved duplicate in the
 * audit table, calls BdvService, and writes one audit row per bank query.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Supabase.Postgrest.Attributes;
using Supabase.Postgrest.Responses;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ValnoRio.Models;
using ValnoRio.Services;

namespace ValnoRio.Components.Pages.Maestro
{
    /// <summary>
    /// Routable page at /maestro/panel. It derives from ComponentBase and overrides BuildRenderTree
    /// directly, so every element, attribute and event handler below is emitted with explicit
    /// builder calls rather than declared as markup.
    /// </summary>
    [Route("/maestro/panel")]
    public class PanelMaestro : ComponentBase
    {
        /// <summary>
        /// Companies whose MaestroId matches the logged-in master, replaced as a whole by
        /// CargarEmpresas. Whether this list is empty decides whether the company form is forced
        /// open and whether the top bar shows a selector or a greeting.
        /// </summary>
        private List<VkEmpresa> MisEmpresas = new();
        /// <summary>
        /// Receptor phones of the active company that feed the receptor select on the Verificar
        /// tab. SincronizarReceptoresEmpresaActiva rebuilds the list whenever the active company
        /// changes or the companies are reloaded.
        /// </summary>
        private List<TelefonoReceptorItem> ReceptoresEmpresaActiva = new();
        /// <summary>
        /// Cashiers of the active company. The count appears in the Cajeros tab label, and
        /// GuardarOperador finds the cashier being edited in this list rather than re-reading it
        /// from the database.
        /// </summary>
        private List<VkUsuarioOperativo> OperadoresEmpresa = new();
        /// <summary>
        /// Audit rows of the active company whose local consultation date equals FechaMonitor and
        /// lies within the ten-day window. The monitor cards and both exports read only this list,
        /// so it has to be reloaded after a verification, a date change or a company change.
        /// </summary>
        private List<VkAuditoriaConsulta> ConsultasDelDia = new();

        /// <summary>
        /// Selects which tab body renders. CambiarTab is only ever called with VERIFICAR, MONITOR,
        /// CAJEROS or EMPRESAS, and the pill highlighting compares against the same strings.
        /// </summary>
        private string TabActual = "VERIFICAR";
        /// <summary>
        /// Error text for the company form, shown only while that form is visible.
        /// MensajeErrorEmpresa plays the same role on the Empresas tab, where failed deletions are
        /// reported.
        /// </summary>
        private string MensajeFeedback = "";
        private string MensajeErrorEmpresa = "";

        /// <summary>
        /// Bank code chosen inside the help modal. AbrirModalAyuda presets it from the form's bank,
        /// and only 0102 has a guide to show.
        /// </summary>
        private string BancoAyudaSeleccionado = "0102";
        /// <summary>
        /// Warning shown under the closing header of the monitor, for example when an export is
        /// attempted on an empty day. Most monitor actions clear it, so an old message does not
        /// survive a date change, a refresh or a tab switch.
        /// </summary>
        private string AvisoExportacion = "";
        /// <summary>
        /// Day whose audit rows the monitor shows. CambiarFechaMonitor keeps it between ten days
        /// before today and today, and every monitor title uses it through EtiquetaFechaMonitor.
        /// </summary>
        private DateTime FechaMonitor = DateTime.Today;
        /// <summary>
        /// Warning set only when a picked date had to be raised to the ten-day limit. It is cleared
        /// by the next date change or by the Hoy button.
        /// </summary>
        private string AvisoFechaMonitor = "";

        // Límite de 5 teléfonos receptores por empresa
        private const int MaxTelefonosBdv = 5;

        // Datos de Ubii — se sustituyen automáticamente si el pago móvil es de Ubii
        private const string UbiiRif = "J407586980";
        /// <summary>
        /// Together with UbiiRif above, these values replace the payer identity, the payer phone
        /// and the origin bank in both the duplicate lookup and the bank query when VerifEsUbii is
        /// set. The audit row still stores the payer's own cédula and phone, but it records the
        /// replaced bank as BancoOrigen.
        /// </summary>
        private const string UbiiTelefono = "04142698301";
        private const string UbiiBanco = "0104";
        /// <summary>
        /// State of the checkbox on the Verificar tab. It is reset to false only after a successful
        /// verification, so a failed query keeps it checked for a retry.
        /// </summary>
        private bool VerifEsUbii = false;

        // Registro / Edición de empresa
        private VkEmpresa? EmpresaActiva;
        /// <summary>
        /// Opens the company form in place of the tabs even when companies exist. The form is also
        /// shown unconditionally while MisEmpresas is empty, whatever the value of this flag.
        /// </summary>
        private bool MostrarFormularioEmpresa = false;
        /// <summary>
        /// Null puts the form in create mode. A value is the Id of the MisEmpresas entry being
        /// edited, and it also switches the badge, the heading, the intro text and the save button
        /// label.
        /// </summary>
        private Guid? EmpresaEnEdicionId = null;
        /// <summary>
        /// Bank code of the company form. The phone and API key sections render only while it is
        /// 0102, which is the only option the select leaves enabled.
        /// </summary>
        private string FormEmpresaBanco = "0102";
        private string FormEmpresaNombre = "";
        /// <summary>
        /// Stored trimmed and upper-cased by GuardarEmpresa. No format check is applied, and an
        /// empty RIF does not block saving.
        /// </summary>
        private string FormEmpresaRif = "";
        /// <summary>
        /// An 11-digit value still left here when the form is saved is added to FormReceptores
        /// automatically by GuardarEmpresa.
        /// </summary>
        private string FormTelefonoInput = "";      // Teléfono que se está escribiendo
        private string FormEtiquetaInput = "";      // Etiqueta que se está escribiendo (opcional)
        /// <summary>
        /// Serialized with VkEmpresa.SerializarReceptores into the TelefonoDestino column on save.
        /// IniciarNuevaEmpresa and IniciarEdicionEmpresa replace this list with a new instance
        /// instead of clearing it in place.
        /// </summary>
        private List<TelefonoReceptorItem> FormReceptores = new();  // Lista real de teléfonos acumulados
        /// <summary>
        /// Required by GuardarEmpresa and stored trimmed in BdvApiKey.
        /// </summary>
        private string FormEmpresaApiKey = "";

        /// <summary>
        /// A non-null value opens the delete-company modal. ConfirmarEliminacionEmpresa sets it;
        /// the close and cancel buttons, a successful delete and a failed delete all clear it.
        /// </summary>
        private VkEmpresa? EmpresaAEliminar = null;
        /// <summary>
        /// Busy flags such as this one and Guardando disable the matching button while its async
        /// handler runs. Each handler resets its flag in a finally block, so an exception cannot
        /// leave a button disabled.
        /// </summary>
        private bool EliminandoEmpresa = false;
        private bool Guardando = false;
        /// <summary>
        /// Help modal visibility. AbrirModalAyuda opens it, and both the close icon and the bottom
        /// button only set it back to false.
        /// </summary>
        private bool MostrarModalAyuda = false;
        /// <summary>
        /// Shows the export dropdown. The toggle button flips it, while tab, date, refresh, company
        /// and export actions force it closed.
        /// </summary>
        private bool MostrarMenuExportar = false;

        // Verificación en campo del Maestro
        private string VerifTelefonoDestino = "";
        /// <summary>
        /// Identity letter that VerificarPagoComoMaestro puts directly before the trimmed cédula: V
        /// with 12345678 gives V12345678.
        /// </summary>
        private string VerifLetra = "V";
        private string VerifCedula = "";
        private string VerifTelefono = "";
        private string VerifBanco = "0102";
        private string VerifReferencia = "";
        /// <summary>
        /// Nullable so the amount box can start empty. The decimal binder stores null for an empty
        /// box, and verification rejects null as well as zero or negative amounts.
        /// </summary>
        private decimal? VerifMonto = null;
        /// <summary>
        /// Payment date. It is sent to the bank service and also stored as a yyyy-MM-dd string in
        /// FechaPago, which is one of the keys of the duplicate lookup.
        /// </summary>
        private DateTime VerifFecha = DateTime.Today;
        /// <summary>
        /// Outcome code that drives the result banner: APROBADO, DUPLICADO, ERROR or any other
        /// state returned by the service. An empty string hides the banner.
        /// </summary>
        private string EstadoVerificacion = "";
        /// <summary>
        /// Body text of that banner: a validation hint, the name stored on a duplicate, the
        /// service's message or an exception message.
        /// </summary>
        private string MensajeVerificacion = "";
        /// <summary>
        /// True while a bank query is running. It disables the verify button and changes its label.
        /// </summary>
        private bool ConsultandoBanco = false;

        // Gestor de Operadores (Cajeros)
        private Guid? OperadorEnEdicionId = null;
        /// <summary>
        /// Cashier form fields. IniciarEdicionOperador fills them from an existing cashier, and
        /// CancelarEdicionOperador clears them.
        /// </summary>
        private string FormOpNombre = "";
        private string FormOpCaja = "";
        private string FormOpUser = "";
        /// <summary>
        /// Must be exactly six digits after trimming before GuardarOperador accepts the form.
        /// </summary>
        private string FormOpPin = "";
        /// <summary>
        /// Error text shown at the top of the Cajeros form for validation, save, toggle and delete
        /// failures.
        /// </summary>
        private string MensajeOperador = "";
        /// <summary>
        /// GuardandoOperador disables the save button during a save, and EliminandoOperador does
        /// the same for the confirm button of the delete-cashier modal.
        /// </summary>
        private bool GuardandoOperador = false;
        /// <summary>
        /// A non-null value opens the delete-cashier modal. The close, cancel, success and failure
        /// paths all reset it to null.
        /// </summary>
        private VkUsuarioOperativo? OperadorAEliminar = null;
        private bool EliminandoOperador = false;

        /// <summary>
        /// Injected services: NavigationManager for redirects, the export service, the bank query
        /// service, shared session state that holds MaestroId, NombreMaestro and the selected
        /// company, and the Supabase client used for every table read and write.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private ReporteExportService ExportService { get; set; } = default!;
        [Inject] private BdvConciliacionService BdvService { get; set; } = default!;
        [Inject] private AppStateService AppState { get; set; } = default!;
        [Inject] private Supabase.Client SupabaseClient { get; set; } = default!;

        // Límite de consulta: solo 10 días hacia atrás desde hoy
        private string FechaMinimaMonitor => DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
        /// <summary>
        /// Both bounds are formatted as yyyy-MM-dd because that is the only value format an HTML
        /// date input accepts for min and max. The browser limits picking with them, and
        /// CambiarFechaMonitor enforces the same ten-day range in C#.
        /// </summary>
        private string FechaMaximaMonitor => DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// Suffix for the monitor titles: HOY when FechaMonitor is today, otherwise the date as
        /// dd/MM/yyyy.
        /// </summary>
        private string EtiquetaFechaMonitor {
            get {
                return FechaMonitor.Date == DateTime.Today ? "HOY" : FechaMonitor.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Emits the whole page on every render. The integer passed to each builder call is a
        /// sequence number that must stay fixed for its source position so the renderer can diff
        /// one render against the next. Elements inside loops reuse the same numbers on purpose,
        /// and a new element needs a fresh unused number rather than a renumbering of the others.
        /// The output is the top bar, then either the company form or the tabs, then any open
        /// modal, then the style block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer screen container. It closes just before the modals, so the fixed overlays
            // render as its siblings rather than inside it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "vk-screen");

            // ---------- Barra superior ----------
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "vk-topbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "flex: 1; margin-right: 10px;");
            // The logo hides itself through its inline onerror handler if the image fails to load,
            // so a missing file leaves only the text brand.
            builder.AddMarkupContent(6, "<div style=\"display:flex; align-items:center; gap:8px;\"><img src=\"images/logo-cyrolin.png\" style=\"height: 22px; border-radius: 5px;\" onerror=\"this.style.display='none'\"> <span class=\"vk-brand-mini\">VALNORIO • MAESTRO</span></div>");
            // With companies present, the top bar shows a selector for the active company. With
            // none, it greets the master by AppState.NombreMaestro instead.
            if (MisEmpresas.Any())
            {
                builder.OpenElement(7, "select");
                builder.AddAttribute(8, "class", "vk-company-selector");
                // This is a plain change handler, not a two-way binder: CambiarEmpresaActiva
                // parses the chosen Guid itself and then reloads that company's data.
                builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CambiarEmpresaActiva));
                foreach (var empresa in MisEmpresas)
                {
                    builder.OpenElement(10, "option");
                    // Each option's value is the company Guid, which CambiarEmpresaActiva parses
                    // back. The selected attribute gets a bool, and Blazor omits a false boolean
                    // attribute, so only the active company's option carries it.
                    builder.AddAttribute(11, "value", empresa.Id);
                    builder.AddAttribute(12, "selected", EmpresaActiva?.Id == empresa.Id);
                    builder.AddContent(13, empresa.RazonSocial);
                    builder.AddContent(14, " (");
                    builder.AddContent(15, BancosVenezuela.ObtenerNombreCorto(empresa.BancoReceptor));
                    builder.AddMarkupContent(16, ") ");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(17, "h3");
                builder.AddAttribute(18, "class", "vk-welcome-title");
                builder.AddContent(19, "Hola, ");
                builder.AddContent(20, AppState.NombreMaestro);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(21, " ");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "vk-btn-logout");
            // Salir ends the session through AppState and then returns to the root page.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Salir));
            builder.AddContent(25, "Salir");
            builder.CloseElement();
            builder.CloseElement();

            // The form takes over the body in two cases. Either no companies exist, as on first
            // use, where the Cancel button is also hidden so the master cannot leave the form, or
            // a create or edit action has set MostrarFormularioEmpresa.
            if (!MisEmpresas.Any() || MostrarFormularioEmpresa)
            {
                // ---------- Formulario de empresa ----------
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "vk-onboarding-card");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "vk-step-badge");
                // The badge, the heading, the intro text and the save button label all switch on
                // EmpresaEnEdicionId; a null value means create mode.
                builder.AddContent(30, !EmpresaEnEdicionId.HasValue ? "CONFIGURACIÓN RÁPIDA DE EMPRESA" : "EDITAR DATOS DE EMPRESA");
                builder.CloseElement();
                builder.AddMarkupContent(31, " ");
                builder.OpenElement(32, "h2");
                builder.AddAttribute(33, "class", "vk-onboard-title");
                builder.AddContent(34, !EmpresaEnEdicionId.HasValue ? "Conecta tu Cuenta Jurídica" : "Actualizar Cuenta Jurídica");
                builder.CloseElement();

                // Only create mode shows the three-step guide, including the button that opens the
                // help modal with the bank-specific instructions.
                if (!EmpresaEnEdicionId.HasValue)
                {
                    builder.AddMarkupContent(35, "<p class=\"vk-onboard-desc\"> Para verificar pagos móviles automáticamente sin entrar al banco, sigue estos pasos: </p>");
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "vk-guide-box");
                    builder.AddMarkupContent(38, "<div class=\"vk-guide-step\"><span class=\"vk-step-num\">1</span> <div>Ingresa desde tu computadora a la banca en línea jurídica de tu banco.</div></div> ");
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "vk-guide-step");
                    builder.AddMarkupContent(41, "<span class=\"vk-step-num\">2</span> ");
                    builder.OpenElement(42, "div");
                    builder.AddMarkupContent(43, " Ubica la sección de ");
                    builder.AddMarkupContent(44, "<strong>API Conciliación Pago Móvil</strong> y copia tus credenciales de conexión. ");
                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "type", "button");
                    builder.AddAttribute(47, "class", "vk-btn-vermas");
                    builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalAyuda));
                    builder.AddMarkupContent(49, "Ver Más (Guía por Banco) →");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(50, " ");
                    builder.AddMarkupContent(51, "<div class=\"vk-guide-step\"><span class=\"vk-step-num\">3</span> <div>Configura tus teléfonos receptores (con etiqueta) y pega tu código credencial aquí abajo.</div></div>");
                    builder.CloseElement();
                }
                else
                {
                    // Edit mode replaces the guide with a one-line description of what can be
                    // changed.
                    builder.AddMarkupContent(52, "<p class=\"vk-onboard-desc\"> Modifica los datos, agrega o quita teléfonos receptores o actualiza tu credencial API. </p>");
                }

                // Shows errors raised by AgregarTelefonoReceptor and by GuardarEmpresa, including
                // exception messages from the database call.
                if (!string.IsNullOrEmpty(MensajeFeedback))
                {
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "vk-result-banner err");
                    builder.AddContent(55, MensajeFeedback);
                    builder.CloseElement();
                }

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "vk-field");
                builder.AddMarkupContent(58, "<label>Banco Receptor de tu Empresa</label> ");
                builder.OpenElement(59, "select");
                builder.AddAttribute(60, "class", "vk-input");
                // Every bound input follows the same two-way pattern. BindConverter formats the
                // value, the onchange binder writes the field back, and SetUpdatesAttributeName
                // names the attribute the binder updates, so a re-render does not overwrite what
                // the user just typed.
                builder.AddAttribute(61, "value", BindConverter.FormatValue(FormEmpresaBanco));
                builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormEmpresaBanco = valor, FormEmpresaBanco));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(63, "option");
                builder.AddAttribute(64, "value", "0102");
                builder.AddContent(65, "0102 - Banco de Venezuela (Disponible)");
                builder.CloseElement();
                builder.AddMarkupContent(66, " ");
                builder.OpenElement(67, "option");
                builder.AddAttribute(68, "value", "0134");
                // The other banks are rendered disabled, which makes 0102 the only selectable code
                // in this form.
                builder.AddAttribute(69, "disabled");
                builder.AddMarkupContent(70, "0134 - Banesco (Próximamente)");
                builder.CloseElement();
                builder.AddMarkupContent(71, " ");
                builder.OpenElement(72, "option");
                builder.AddAttribute(73, "value", "0105");
                builder.AddAttribute(74, "disabled");
                builder.AddMarkupContent(75, "0105 - Banco Mercantil (Próximamente)");
                builder.CloseElement();
                builder.AddMarkupContent(76, " ");
                builder.OpenElement(77, "option");
                builder.AddAttribute(78, "value", "0191");
                builder.AddAttribute(79, "disabled");
                builder.AddMarkupContent(80, "0191 - BNC (Próximamente)");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(81, " ");

                // Name and RIF sit on one row. Neither is validated here, and GuardarEmpresa
                // requires only the name of the two.
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "vk-row");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "vk-col-7");
                builder.AddMarkupContent(86, "<label>Nombre o Razón Social</label> ");
                builder.OpenElement(87, "input");
                builder.AddAttribute(88, "type", "text");
                builder.AddAttribute(89, "placeholder", "Ej: Panadería El Sol C.A.");
                builder.AddAttribute(90, "class", "vk-input");
                builder.AddAttribute(91, "value", BindConverter.FormatValue(FormEmpresaNombre));
                builder.AddAttribute(92, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormEmpresaNombre = valor, FormEmpresaNombre));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(93, " ");
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "vk-col-5");
                builder.AddMarkupContent(96, "<label>RIF Jurídico</label> ");
                builder.OpenElement(97, "input");
                builder.AddAttribute(98, "type", "text");
                builder.AddAttribute(99, "placeholder", "J-12345678-9");
                builder.AddAttribute(100, "class", "vk-input");
                builder.AddAttribute(101, "value", BindConverter.FormatValue(FormEmpresaRif));
                builder.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormEmpresaRif = valor, FormEmpresaRif));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Receptor phones and the API key are collected only for bank code 0102. With any
                // other code these sections are not rendered at all.
                if (FormEmpresaBanco == "0102")
                {
                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "vk-bank-section");
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "vk-bank-section-head");
                    builder.AddMarkupContent(107, "<span>TELÉFONOS RECEPTORES BDV</span> ");
                    builder.OpenElement(108, "span");
                    builder.AddAttribute(109, "class", "vk-counter-pill");
                    // The counter pill shows the current count against the cap, for example 3 / 5.
                    builder.AddContent(110, FormReceptores.Count);
                    builder.AddContent(111, " / ");
                    builder.AddContent(112, MaxTelefonosBdv);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Once five phones are listed, the entry row is replaced by a notice.
                    // AgregarTelefonoReceptor enforces the same cap on its own, because
                    // GuardarEmpresa calls it directly.
                    if (FormReceptores.Count < MaxTelefonosBdv)
                    {
                        builder.OpenElement(113, "div");
                        builder.AddAttribute(114, "class", "vk-row");
                        builder.AddAttribute(115, "style", "margin-bottom:8px;");
                        builder.OpenElement(116, "div");
                        builder.AddAttribute(117, "class", "vk-col-6");
                        builder.AddMarkupContent(118, "<label>Número (11 dígitos)</label> ");
                        builder.OpenElement(119, "input");
                        builder.AddAttribute(120, "type", "tel");
                        // maxlength stops typing after 11 characters in the browser only. The
                        // exact length and the digits-only rule are checked in
                        // AgregarTelefonoReceptor.
                        builder.AddAttribute(121, "maxlength", "11");
                        builder.AddAttribute(122, "placeholder", "04XX1234567");
                        builder.AddAttribute(123, "class", "vk-input");
                        builder.AddAttribute(124, "value", BindConverter.FormatValue(FormTelefonoInput));
                        builder.AddAttribute(125, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormTelefonoInput = valor, FormTelefonoInput));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(126, " ");
                        builder.OpenElement(127, "div");
                        builder.AddAttribute(128, "class", "vk-col-6");
                        builder.AddMarkupContent(129, "<label>Etiqueta (Opcional)</label> ");
                        builder.OpenElement(130, "input");
                        builder.AddAttribute(131, "type", "text");
                        // The 25-character label limit is applied by the browser only;
                        // AgregarTelefonoReceptor strips commas and vertical bars but does not
                        // check length.
                        builder.AddAttribute(132, "maxlength", "25");
                        builder.AddAttribute(133, "placeholder", "Ej: Principal / Caja 2");
                        builder.AddAttribute(134, "class", "vk-input");
                        builder.AddAttribute(135, "value", BindConverter.FormatValue(FormEtiquetaInput));
                        builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormEtiquetaInput = valor, FormEtiquetaInput));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(137, "button");
                        builder.AddAttribute(138, "type", "button");
                        builder.AddAttribute(139, "class", "vk-btn-add-phone");
                        // Adding validates the typed number, then appends it or relabels the
                        // existing entry, and clears both inputs on success.
                        builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarTelefonoReceptor));
                        builder.AddMarkupContent(141, " + AGREGAR TELÉFONO RECEPTOR ");
                        builder.CloseElement();
                    }
                    else
                    {
                        // Shown in place of the entry row when the cap is reached.
                        builder.OpenElement(142, "div");
                        builder.AddAttribute(143, "class", "vk-log-meta");
                        builder.AddAttribute(144, "style", "color:#00E676; margin-bottom:8px;");
                        builder.AddMarkupContent(145, " Has alcanzado el máximo de ");
                        builder.AddContent(146, MaxTelefonosBdv);
                        builder.AddMarkupContent(147, " teléfonos receptores para esta empresa. ");
                        builder.CloseElement();
                    }

                    if (FormReceptores.Any())
                    {
                        builder.OpenElement(148, "div");
                        builder.AddAttribute(149, "class", "vk-receptor-list");
                        // The foreach variable is a new variable on each iteration, so each edit
                        // and remove lambda captures its own entry rather than the last one.
                        foreach (var rec in FormReceptores)
                        {
                            builder.OpenElement(150, "div");
                            builder.AddAttribute(151, "class", "vk-receptor-row");
                            builder.OpenElement(152, "div");
                            builder.AddAttribute(153, "style", "flex:1;");
                            builder.OpenElement(154, "strong");
                            builder.AddAttribute(155, "style", "color:#FFFFFF;");
                            builder.AddMarkupContent(156, "📱 ");
                            builder.AddContent(157, rec.Numero);
                            builder.CloseElement();
                            // The label chip is drawn only when the label is not blank.
                            if (!string.IsNullOrWhiteSpace(rec.Etiqueta))
                            {
                                builder.OpenElement(158, "span");
                                builder.AddAttribute(159, "class", "vk-etiqueta-tag");
                                builder.AddContent(160, rec.Etiqueta);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.AddMarkupContent(161, " ");
                            builder.OpenElement(162, "button");
                            builder.AddAttribute(163, "type", "button");
                            builder.AddAttribute(164, "class", "vk-chip-edit");
                            builder.AddAttribute(165, "title", "Editar etiqueta");
                            // Editing moves the entry back into the inputs and removes it from the
                            // list. Adding it again, or saving the form with the number still in
                            // the input, puts it back.
                            builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditarReceptorEnFormulario(rec)));
                            builder.AddMarkupContent(167, "✏\uFE0F");
                            builder.CloseElement();
                            builder.AddMarkupContent(168, " ");
                            builder.OpenElement(169, "button");
                            builder.AddAttribute(170, "type", "button");
                            builder.AddAttribute(171, "class", "vk-chip-del");
                            builder.AddAttribute(172, "title", "Quitar");
                            // Removal is by reference, so only the entry this row was drawn from
                            // is taken out.
                            builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuitarTelefonoReceptor(rec)));
                            builder.AddMarkupContent(174, "✕");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(175, "div");
                        builder.AddAttribute(176, "class", "vk-log-meta");
                        builder.AddAttribute(177, "style", "margin-top:8px;");
                        // Hint for an empty list. GuardarEmpresa refuses to save a company with no
                        // receptors.
                        builder.AddMarkupContent(178, " Agrega entre 1 y ");
                        builder.AddContent(179, MaxTelefonosBdv);
                        builder.AddMarkupContent(180, " teléfonos afiliados a tu PagomóvilBDV Jurídico. ");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // API key input. GuardarEmpresa trims it and requires it to be non-blank.
                    builder.OpenElement(181, "div");
                    builder.AddAttribute(182, "class", "vk-field");
                    builder.AddMarkupContent(183, "<label>Código X-API-Key del Banco de Venezuela</label> ");
                    builder.OpenElement(184, "input");
                    builder.AddAttribute(185, "type", "text");
                    builder.AddAttribute(186, "placeholder", "Pega aquí tu X-API-Key");
                    builder.AddAttribute(187, "class", "vk-input");
                    builder.AddAttribute(188, "value", BindConverter.FormatValue(FormEmpresaApiKey));
                    builder.AddAttribute(189, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormEmpresaApiKey = valor, FormEmpresaApiKey));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(190, "button");
                builder.AddAttribute(191, "class", "vk-btn-primary");
                // Disabled while Guardando is true. Blazor re-renders as soon as the async handler
                // first yields, so the GUARDANDO label is visible during the database call.
                builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarEmpresa));
                builder.AddAttribute(193, "disabled", Guardando);
                builder.AddContent(194, Guardando ? "GUARDANDO..." : !EmpresaEnEdicionId.HasValue ? "GUARDAR EMPRESA Y CONTINUAR" : "ACTUALIZAR EMPRESA");
                builder.CloseElement();
                // Cancel appears only when at least one company exists; on first setup the form
                // cannot be dismissed.
                if (MisEmpresas.Any())
                {
                    builder.OpenElement(195, "button");
                    builder.AddAttribute(196, "class", "vk-btn-cancel");
                    builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarFormularioEmpresa));
                    builder.AddContent(198, "Cancelar");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // ---------- Pestañas ----------
                builder.OpenElement(199, "div");
                // Tab pills, where the pill for TabActual gets the active CSS class. Every click
                // goes through CambiarTab, which also closes the export menu and reloads audit
                // rows when Monitor is chosen.
                builder.AddAttribute(200, "class", "vk-nav-pills");
                builder.OpenElement(201, "button");
                builder.AddAttribute(202, "class", "vk-pill " + (TabActual == "VERIFICAR" ? "active" : ""));
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarTab("VERIFICAR")));
                builder.AddContent(204, "Verificar");
                builder.CloseElement();
                builder.AddMarkupContent(205, " ");
                builder.OpenElement(206, "button");
                builder.AddAttribute(207, "class", "vk-pill " + (TabActual == "MONITOR" ? "active" : ""));
                builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarTab("MONITOR")));
                builder.AddContent(209, "Monitor");
                builder.CloseElement();
                builder.AddMarkupContent(210, " ");
                builder.OpenElement(211, "button");
                builder.AddAttribute(212, "class", "vk-pill " + (TabActual == "CAJEROS" ? "active" : ""));
                builder.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarTab("CAJEROS")));
                builder.AddContent(214, "Cajeros (");
                // The tab label carries the number of cashiers loaded for the active company.
                builder.AddContent(215, OperadoresEmpresa.Count);
                builder.AddContent(216, ")");
                builder.CloseElement();
                builder.AddMarkupContent(217, " ");
                builder.OpenElement(218, "button");
                builder.AddAttribute(219, "class", "vk-pill " + (TabActual == "EMPRESAS" ? "active" : ""));
                builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarTab("EMPRESAS")));
                builder.AddContent(221, "Empresas");
                builder.CloseElement();
                builder.CloseElement();

                // ---------- Verificar ----------
                if (TabActual == "VERIFICAR" && EmpresaActiva != null)
                {
                    // The verification card renders only while a company is active. CargarEmpresas
                    // sets one whenever companies exist.
                    builder.OpenElement(222, "div");
                    builder.AddAttribute(223, "class", "vk-card");
                    builder.OpenElement(224, "div");
                    builder.AddAttribute(225, "class", "vk-card-header");
                    builder.AddMarkupContent(226, "<span class=\"vk-tag\">VERIFICACIÓN DIRECTA (MAESTRO)</span> ");
                    builder.OpenElement(227, "span");
                    // The card header names the active company's receiving bank.
                    builder.AddContent(228, BancosVenezuela.ObtenerNombreCorto(EmpresaActiva.BancoReceptor));
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!string.IsNullOrEmpty(EstadoVerificacion))
                    {
                        // Banner style and title come from EstadoVerificacion. APROBADO is green
                        // and DUPLICADO amber; anything else is red. Among the red states, ERROR
                        // reads as missing data, and any other code reads as payment not found.
                        string claseBanner = EstadoVerificacion == "APROBADO" ? "ok" : EstadoVerificacion == "DUPLICADO" ? "warn" : "err";
                        string tituloBanner = EstadoVerificacion == "APROBADO" ? "✓ PAGO VERIFICADO EN BDV"
                            : EstadoVerificacion == "DUPLICADO" ? "⚠ PAGO YA RECLAMADO"
                            : EstadoVerificacion == "ERROR" ? "✕ FALTAN DATOS"
                            : "✕ PAGO NO ENCONTRADO";
                        builder.OpenElement(229, "div");
                        builder.AddAttribute(230, "class", "vk-result-banner " + claseBanner);
                        builder.OpenElement(231, "strong");
                        builder.AddContent(232, tituloBanner);
                        builder.CloseElement();
                        builder.AddMarkupContent(233, " ");
                        builder.OpenElement(234, "div");
                        builder.AddContent(235, MensajeVerificacion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(236, "div");
                    builder.AddAttribute(237, "class", "vk-field");
                    builder.AddMarkupContent(238, "<label>Teléfono Receptor (Número de tu empresa que recibió el pago)</label> ");
                    builder.OpenElement(239, "select");
                    // With more than one receptor the select is highlighted, so the master notices
                    // that a choice is needed.
                    builder.AddAttribute(240, "class", "vk-input " + (ReceptoresEmpresaActiva.Count > 1 ? "vk-input-multi" : ""));
                    builder.AddAttribute(241, "value", BindConverter.FormatValue(VerifTelefonoDestino));
                    builder.AddAttribute(242, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifTelefonoDestino = valor, VerifTelefonoDestino));
                    builder.SetUpdatesAttributeName("value");
                    // Options use the bare number as their value and TextoVisible as their text.
                    // VerifTelefonoDestino therefore holds a number, which
                    // SincronizarReceptoresEmpresaActiva defaults to the first receptor.
                    foreach (var receptor in ReceptoresEmpresaActiva)
                    {
                        builder.OpenElement(243, "option");
                        builder.AddAttribute(244, "value", receptor.Numero);
                        builder.AddMarkupContent(245, "📱 ");
                        builder.AddContent(246, receptor.TextoVisible);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(247, " ");

                    builder.OpenElement(248, "div");
                    builder.AddAttribute(249, "class", "vk-row");
                    builder.OpenElement(250, "div");
                    builder.AddAttribute(251, "class", "vk-col-3");
                    builder.AddMarkupContent(252, "<label>Letra</label> ");
                    builder.OpenElement(253, "select");
                    builder.AddAttribute(254, "class", "vk-input");
                    // V, E or J, placed before the cédula when the query is built.
                    builder.AddAttribute(255, "value", BindConverter.FormatValue(VerifLetra));
                    builder.AddAttribute(256, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifLetra = valor, VerifLetra));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(257, "option");
                    builder.AddAttribute(258, "value", "V");
                    builder.AddContent(259, "V");
                    builder.CloseElement();
                    builder.AddMarkupContent(260, " ");
                    builder.OpenElement(261, "option");
                    builder.AddAttribute(262, "value", "E");
                    builder.AddContent(263, "E");
                    builder.CloseElement();
                    builder.AddMarkupContent(264, " ");
                    builder.OpenElement(265, "option");
                    builder.AddAttribute(266, "value", "J");
                    builder.AddContent(267, "J");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(268, " ");
                    builder.OpenElement(269, "div");
                    builder.AddAttribute(270, "class", "vk-col-9");
                    builder.AddMarkupContent(271, "<label>Cédula del Cliente Pagador</label> ");
                    // The cédula is typed without its letter; VerificarPagoComoMaestro trims it
                    // and prefixes VerifLetra.
                    builder.OpenElement(272, "input");
                    builder.AddAttribute(273, "type", "tel");
                    builder.AddAttribute(274, "placeholder", "Ej: 12345678");
                    builder.AddAttribute(275, "class", "vk-input");
                    builder.AddAttribute(276, "value", BindConverter.FormatValue(VerifCedula));
                    builder.AddAttribute(277, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifCedula = valor, VerifCedula));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(278, " ");

                    builder.OpenElement(279, "div");
                    builder.AddAttribute(280, "class", "vk-row");
                    builder.OpenElement(281, "div");
                    builder.AddAttribute(282, "class", "vk-col-6");
                    builder.AddMarkupContent(283, "<label>Teléfono Pagador</label> ");
                    // The browser caps the payer phone at 11 characters, and verification requires
                    // exactly 11.
                    builder.OpenElement(284, "input");
                    builder.AddAttribute(285, "type", "tel");
                    builder.AddAttribute(286, "maxlength", "11");
                    builder.AddAttribute(287, "placeholder", "04XX1234567");
                    builder.AddAttribute(288, "class", "vk-input");
                    builder.AddAttribute(289, "value", BindConverter.FormatValue(VerifTelefono));
                    builder.AddAttribute(290, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifTelefono = valor, VerifTelefono));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(291, " ");
                    builder.OpenElement(292, "div");
                    builder.AddAttribute(293, "class", "vk-col-6");
                    builder.AddMarkupContent(294, "<label>Banco Origen</label> ");
                    builder.OpenElement(295, "select");
                    builder.AddAttribute(296, "class", "vk-input");
                    builder.AddAttribute(297, "value", BindConverter.FormatValue(VerifBanco));
                    builder.AddAttribute(298, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifBanco = valor, VerifBanco));
                    builder.SetUpdatesAttributeName("value");
                    // Origin banks come from BancosVenezuela.ListaCompleta, each with its code as
                    // the option value.
                    foreach (var banco in BancosVenezuela.ListaCompleta)
                    {
                        builder.OpenElement(299, "option");
                        builder.AddAttribute(300, "value", banco.Codigo);
                        builder.AddContent(301, banco.Codigo);
                        builder.AddContent(302, " - ");
                        builder.AddContent(303, banco.Nombre);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(304, " ");

                    builder.OpenElement(305, "div");
                    builder.AddAttribute(306, "class", "vk-row");
                    builder.OpenElement(307, "div");
                    builder.AddAttribute(308, "class", "vk-col-6");
                    builder.AddMarkupContent(309, "<label>Referencia</label> ");
                    // The reference is trimmed for the duplicate lookup and for the audit row.
                    builder.OpenElement(310, "input");
                    builder.AddAttribute(311, "type", "tel");
                    builder.AddAttribute(312, "placeholder", "N° de referencia");
                    builder.AddAttribute(313, "class", "vk-input vk-highlight");
                    builder.AddAttribute(314, "value", BindConverter.FormatValue(VerifReferencia));
                    builder.AddAttribute(315, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifReferencia = valor, VerifReferencia));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(316, " ");
                    builder.OpenElement(317, "div");
                    builder.AddAttribute(318, "class", "vk-col-6");
                    builder.AddMarkupContent(319, "<label>Monto (Bs.)</label> ");
                    builder.OpenElement(320, "input");
                    builder.AddAttribute(321, "type", "number");
                    builder.AddAttribute(322, "step", "0.01");
                    builder.AddAttribute(323, "placeholder", "0.00");
                    builder.AddAttribute(324, "class", "vk-input vk-highlight");
                    // The amount is formatted and parsed with the invariant culture because a
                    // number input always uses a dot as decimal separator, whatever culture the
                    // page runs in. An empty box binds to null.
                    builder.AddAttribute(325, "value", BindConverter.FormatValue(VerifMonto, CultureInfo.InvariantCulture));
                    builder.AddAttribute(326, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifMonto = valor, VerifMonto, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(327, " ");

                    builder.OpenElement(328, "div");
                    builder.AddAttribute(329, "class", "vk-row");
                    builder.AddAttribute(330, "style", "align-items: stretch;");
                    builder.OpenElement(331, "div");
                    builder.AddAttribute(332, "class", "vk-col-5");
                    builder.AddMarkupContent(333, "<label>Fecha del Pago</label> ");
                    builder.OpenElement(334, "input");
                    builder.AddAttribute(335, "type", "date");
                    // showPicker opens the browser's native date picker on click. It sits in
                    // try/catch because browsers that lack the method, or refuse the call, throw.
                    builder.AddAttribute(336, "onclick", "try{this.showPicker()}catch(e){}");
                    builder.AddAttribute(337, "class", "vk-input");
                    // Formatted as yyyy-MM-dd with the invariant culture, the only value format a
                    // date input understands.
                    builder.AddAttribute(338, "value", BindConverter.FormatValue(VerifFecha, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    builder.AddAttribute(339, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifFecha = valor, VerifFecha, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(340, " ");
                    builder.OpenElement(341, "div");
                    builder.AddAttribute(342, "class", "vk-col-7");
                    builder.AddAttribute(343, "style", "display:flex; flex-direction:column; justify-content:flex-end;");
                    builder.OpenElement(344, "label");
                    builder.AddAttribute(345, "class", "vk-ubii-box " + (VerifEsUbii ? "checked" : ""));
                    builder.OpenElement(346, "input");
                    builder.AddAttribute(347, "type", "checkbox");
                    builder.AddAttribute(348, "class", "vk-ubii-check");
                    // A checkbox binds through its checked attribute rather than value, so that
                    // attribute is named in SetUpdatesAttributeName below.
                    builder.AddAttribute(349, "checked", BindConverter.FormatValue(VerifEsUbii));
                    builder.AddAttribute(350, "onchange", EventCallback.Factory.CreateBinder(this, valor => VerifEsUbii = valor, VerifEsUbii));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddMarkupContent(351, " ");
                    builder.AddMarkupContent(352, "<span>Marcar si el pago móvil es de Ubii</span>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(353, " ");

                    builder.OpenElement(354, "button");
                    builder.AddAttribute(355, "class", "vk-btn-primary");
                    // Disabled while ConsultandoBanco is true. The flag is set before the first
                    // await, so a second click cannot start a parallel query once the re-render
                    // has happened.
                    builder.AddAttribute(356, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerificarPagoComoMaestro));
                    builder.AddAttribute(357, "disabled", ConsultandoBanco);
                    builder.AddContent(358, ConsultandoBanco ? "CONSULTANDO BANCO DE VENEZUELA..." : "VERIFICAR PAGO MÓVIL AHORA");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // ---------- Monitor ----------
                if (TabActual == "MONITOR")
                {
                    // Monitor tab: a date filter with the retention note, KPI boxes, per-cashier
                    // and per-receptor totals of approved payments, and the full history of the
                    // chosen day.
                    builder.OpenElement(359, "div");
                    builder.AddAttribute(360, "class", "vk-card");
                    builder.AddAttribute(361, "style", "padding: 12px 14px;");
                    builder.OpenElement(362, "div");
                    builder.AddAttribute(363, "class", "vk-date-filter-row");
                    builder.OpenElement(364, "div");
                    builder.AddAttribute(365, "style", "flex:1;");
                    builder.AddMarkupContent(366, "<label style=\"margin-bottom:4px;\">Consultar Fecha de Cierre</label> ");
                    builder.OpenElement(367, "input");
                    builder.AddAttribute(368, "type", "date");
                    builder.AddAttribute(369, "class", "vk-input");
                    // This date input has no binder: CambiarFechaMonitor receives the raw value so
                    // it can clamp it before storing it. min and max restrict the browser picker
                    // to the last ten days.
                    builder.AddAttribute(370, "value", FechaMonitor.ToString("yyyy-MM-dd"));
                    builder.AddAttribute(371, "min", FechaMinimaMonitor);
                    builder.AddAttribute(372, "max", FechaMaximaMonitor);
                    builder.AddAttribute(373, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CambiarFechaMonitor));
                    builder.CloseElement();
                    builder.CloseElement();
                    // The Hoy button shows only while another day is being viewed.
                    if (FechaMonitor.Date != DateTime.Today)
                    {
                        builder.OpenElement(374, "button");
                        builder.AddAttribute(375, "class", "vk-btn-today");
                        builder.AddAttribute(376, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VolverAHoyMonitor));
                        builder.AddContent(377, "Hoy");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(378, " ");

                    builder.OpenElement(379, "div");
                    builder.AddAttribute(380, "class", "vk-retention-note");
                    builder.AddAttribute(381, "style", "margin-top: 10px; margin-bottom: 0;");
                    builder.AddMarkupContent(382, " 📅 ");
                    builder.AddMarkupContent(383, "<strong>Recordatorio:</strong> Solo se pueden consultar y exportar operaciones hasta ");
                    builder.AddMarkupContent(384, "<strong>10 días atrás</strong> (desde el ");
                    // The note prints the earliest allowed day, computed the same way as the clamp
                    // limit in CambiarFechaMonitor.
                    builder.AddContent(385, DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy"));
                    builder.AddMarkupContent(386, "). Pasado ese tiempo los registros se eliminan automáticamente. ");
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(AvisoFechaMonitor))
                    {
                        builder.OpenElement(387, "div");
                        builder.AddAttribute(388, "class", "vk-result-banner warn");
                        builder.AddAttribute(389, "style", "margin-top:8px; margin-bottom:0; padding:8px 10px; font-size:12px;");
                        builder.AddContent(390, AvisoFechaMonitor);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Only APROBADO rows count toward the KPIs and the closing totals. The history
                    // further down lists every state.
                    var aprobados = ConsultasDelDia.Where(x => x.EstadoInterno == "APROBADO").ToList();

                    builder.OpenElement(391, "div");
                    builder.AddAttribute(392, "class", "vk-kpi-grid");
                    builder.OpenElement(393, "div");
                    builder.AddAttribute(394, "class", "vk-kpi-box");
                    builder.OpenElement(395, "span");
                    builder.AddAttribute(396, "class", "vk-kpi-label");
                    builder.AddContent(397, "Aprobados (");
                    builder.AddContent(398, EtiquetaFechaMonitor);
                    builder.AddContent(399, ")");
                    builder.CloseElement();
                    builder.AddMarkupContent(400, " ");
                    builder.OpenElement(401, "span");
                    builder.AddAttribute(402, "class", "vk-kpi-num");
                    builder.AddContent(403, aprobados.Count);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(404, " ");
                    builder.OpenElement(405, "div");
                    builder.AddAttribute(406, "class", "vk-kpi-box");
                    builder.AddMarkupContent(407, "<span class=\"vk-kpi-label\">Total Verificado (Bs.)</span> ");
                    builder.OpenElement(408, "span");
                    builder.AddAttribute(409, "class", "vk-kpi-money");
                    // Sum of Importe over approved rows, formatted with N2, which applies the
                    // current culture's separators and two decimals; 1234.5 appears as 1,234.50
                    // under en-US.
                    builder.AddContent(410, aprobados.Sum(x => x.Importe).ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(411, "div");
                    builder.AddAttribute(412, "class", "vk-card");
                    builder.OpenElement(413, "div");
                    builder.AddAttribute(414, "class", "vk-card-header");
                    builder.OpenElement(415, "span");
                    builder.AddContent(416, "CIERRE POR CAJA (");
                    builder.AddContent(417, EtiquetaFechaMonitor);
                    builder.AddContent(418, ")");
                    builder.CloseElement();
                    builder.AddMarkupContent(419, " ");
                    builder.OpenElement(420, "div");
                    builder.AddAttribute(421, "class", "vk-actions-right");
                    builder.OpenElement(422, "div");
                    builder.AddAttribute(423, "class", "vk-dropdown-wrap");
                    builder.OpenElement(424, "button");
                    builder.AddAttribute(425, "class", "vk-btn-export");
                    // Toggling the dropdown also clears any earlier export warning.
                    builder.AddAttribute(426, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        AvisoExportacion = string.Empty;
                        MostrarMenuExportar = !MostrarMenuExportar;
                    }));
                    builder.AddMarkupContent(427, " 📥 Exportar ▾ ");
                    builder.CloseElement();
                    // Both menu items close the menu first and show a warning instead of exporting
                    // when the day has no rows.
                    if (MostrarMenuExportar)
                    {
                        builder.OpenElement(428, "div");
                        builder.AddAttribute(429, "class", "vk-dropdown-menu");
                        builder.OpenElement(430, "button");
                        builder.AddAttribute(431, "class", "vk-dropdown-item");
                        builder.AddAttribute(432, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DescargarCsvMaestro));
                        builder.AddMarkupContent(433, "📊 Descargar Excel (.CSV)");
                        builder.CloseElement();
                        builder.AddMarkupContent(434, " ");
                        builder.OpenElement(435, "button");
                        builder.AddAttribute(436, "class", "vk-dropdown-item");
                        builder.AddAttribute(437, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DescargarPdfMaestro));
                        builder.AddMarkupContent(438, "📄 Generar Reporte (.PDF)");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(439, " ");
                    builder.OpenElement(440, "button");
                    builder.AddAttribute(441, "class", "vk-btn-refresh");
                    // Refresh re-reads the audit rows for the same date without changing
                    // FechaMonitor.
                    builder.AddAttribute(442, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefrescarMonitor));
                    builder.AddMarkupContent(443, "↻");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!string.IsNullOrEmpty(AvisoExportacion))
                    {
                        builder.OpenElement(444, "div");
                        builder.AddAttribute(445, "class", "vk-result-banner warn");
                        builder.AddAttribute(446, "style", "padding:8px 10px; font-size:12px;");
                        builder.AddContent(447, AvisoExportacion);
                        builder.CloseElement();
                    }

                    // With no approvals, the closing section shows its empty message even if
                    // rejected or duplicate queries exist for the day.
                    if (!aprobados.Any())
                    {
                        builder.AddMarkupContent(448, "<div class=\"vk-empty-msg\">No hay pagos móviles aprobados registrados para esta fecha.</div>");
                    }
                    else
                    {
                        // One row per distinct VerificadoPorNombre, so the master's own checks
                        // group under the Maestro label that VerificarPagoComoMaestro stores. For
                        // example, two approvals of 100 and 50 by the same name show (2 pagos) and
                        // Bs. 150.00 under a dot-decimal culture.
                        foreach (var grupoCaja in aprobados.GroupBy(x => x.VerificadoPorNombre))
                        {
                            builder.OpenElement(449, "div");
                            builder.AddAttribute(450, "class", "vk-cierre-row");
                            builder.OpenElement(451, "span");
                            builder.OpenElement(452, "strong");
                            builder.AddContent(453, grupoCaja.Key);
                            builder.CloseElement();
                            builder.AddContent(454, " (");
                            builder.AddContent(455, grupoCaja.Count());
                            builder.AddContent(456, " pagos)");
                            builder.CloseElement();
                            builder.AddMarkupContent(457, " ");
                            builder.OpenElement(458, "span");
                            builder.AddAttribute(459, "class", "vk-green-text");
                            builder.AddContent(460, "Bs. ");
                            builder.AddContent(461, grupoCaja.Sum(x => x.Importe).ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // The receptor breakdown appears only when at least one approved row has a
                        // receptor. Rows without one are then grouped under Sin especificar.
                        if (aprobados.Any(x => !string.IsNullOrWhiteSpace(x.TelefonoDestino)))
                        {
                            builder.AddMarkupContent(462, "<div class=\"vk-sub-header\">DESGLOSE POR TELÉFONO RECEPTOR</div>");
                            foreach (var grupoTelefono in aprobados.GroupBy(x => string.IsNullOrWhiteSpace(x.TelefonoDestino) ? "Sin especificar" : x.TelefonoDestino))
                            {
                                builder.OpenElement(463, "div");
                                builder.AddAttribute(464, "class", "vk-cierre-row");
                                builder.OpenElement(465, "span");
                                builder.AddMarkupContent(466, "📱 ");
                                builder.AddContent(467, grupoTelefono.Key);
                                builder.AddContent(468, " (");
                                builder.AddContent(469, grupoTelefono.Count());
                                builder.AddContent(470, ")");
                                builder.CloseElement();
                                builder.AddMarkupContent(471, " ");
                                builder.OpenElement(472, "span");
                                builder.AddAttribute(473, "class", "vk-green-text");
                                builder.AddContent(474, "Bs. ");
                                builder.AddContent(475, grupoTelefono.Sum(x => x.Importe).ToString("N2"));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }
                    }
                    builder.CloseElement();

                    builder.OpenElement(476, "div");
                    builder.AddAttribute(477, "class", "vk-card");
                    builder.OpenElement(478, "div");
                    builder.AddAttribute(479, "class", "vk-card-header");
                    builder.OpenElement(480, "span");
                    builder.AddContent(481, "HISTORIAL DE CONSULTAS (");
                    builder.AddContent(482, EtiquetaFechaMonitor);
                    builder.AddContent(483, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                    // Empty-state message for the history; the loop below draws nothing in that
                    // case.
                    if (!ConsultasDelDia.Any())
                    {
                        builder.AddMarkupContent(484, "<div class=\"vk-empty-msg\">Sin consultas registradas en esta fecha.</div>");
                    }
                    // Newest first, by FechaHoraConsulta.
                    foreach (var consulta in ConsultasDelDia.OrderByDescending(x => x.FechaHoraConsulta))
                    {
                        builder.OpenElement(485, "div");
                        builder.AddAttribute(486, "class", "vk-log-item");
                        builder.OpenElement(487, "div");
                        builder.OpenElement(488, "span");
                        // The state string is reused as a CSS class. Styles exist for APROBADO,
                        // DUPLICADO and NO_EXISTE, and any other state gets only the base badge
                        // look.
                        builder.AddAttribute(489, "class", "vk-log-status " + consulta.EstadoInterno);
                        builder.AddContent(490, consulta.EstadoInterno);
                        builder.CloseElement();
                        builder.AddMarkupContent(491, " ");
                        builder.OpenElement(492, "strong");
                        builder.AddContent(493, "Ref: ");
                        builder.AddContent(494, consulta.Referencia);
                        builder.CloseElement();
                        builder.AddMarkupContent(495, " • Bs. ");
                        builder.AddContent(496, consulta.Importe.ToString("N2"));
                        builder.AddMarkupContent(497, " ");
                        builder.OpenElement(498, "div");
                        builder.AddAttribute(499, "class", "vk-log-meta");
                        builder.AddContent(500, consulta.VerificadoPorNombre);
                        builder.AddMarkupContent(501, " • Pagador: ");
                        builder.AddContent(502, consulta.CedulaPagador);
                        builder.AddContent(503, " (");
                        builder.AddContent(504, BancosVenezuela.ObtenerNombreCorto(consulta.BancoOrigen));
                        builder.AddContent(505, ")");
                        builder.CloseElement();
                        // The receptor line is drawn only when the row has one.
                        if (!string.IsNullOrWhiteSpace(consulta.TelefonoDestino))
                        {
                            builder.OpenElement(506, "div");
                            builder.AddAttribute(507, "class", "vk-log-meta");
                            builder.AddAttribute(508, "style", "color:#94A3B8;");
                            builder.AddMarkupContent(509, "📱 Receptor: ");
                            builder.AddContent(510, consulta.TelefonoDestino);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(511, " ");
                        builder.OpenElement(512, "div");
                        builder.AddAttribute(513, "class", "vk-log-time");
                        // VerificarPagoComoMaestro stores the consultation time in UTC; it is
                        // shown here in local time on a 12-hour clock with an AM/PM designator.
                        builder.AddContent(514, consulta.FechaHoraConsulta.ToLocalTime().ToString("hh:mm tt"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // ---------- Cajeros ----------
                if (TabActual == "CAJEROS")
                {
                    // Cashiers tab: a create or edit form bound to the active company, followed by
                    // the list of that company's cashiers.
                    builder.OpenElement(515, "div");
                    builder.AddAttribute(516, "class", "vk-card");
                    builder.OpenElement(517, "div");
                    builder.AddAttribute(518, "style", "display:flex; justify-content:space-between; align-items:center; margin-bottom:10px;");
                    builder.OpenElement(519, "h4");
                    builder.AddAttribute(520, "style", "margin:0; color:#00E676;");
                    // The heading and the mode badge switch on OperadorEnEdicionId; a null value
                    // means create mode.
                    builder.AddContent(521, !OperadorEnEdicionId.HasValue ? "Crear Nuevo Cajero / Operador" : "Editar Cajero / Operador");
                    builder.CloseElement();
                    if (OperadorEnEdicionId.HasValue)
                    {
                        builder.AddMarkupContent(522, "<span class=\"vk-step-badge\">MODO EDICIÓN</span>");
                    }
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(MensajeOperador))
                    {
                        builder.OpenElement(523, "div");
                        builder.AddAttribute(524, "class", "vk-result-banner err");
                        builder.AddAttribute(525, "style", "padding:8px 10px; font-size:12px;");
                        builder.AddContent(526, MensajeOperador);
                        builder.CloseElement();
                    }

                    builder.OpenElement(527, "div");
                    builder.AddAttribute(528, "class", "vk-row");
                    builder.OpenElement(529, "div");
                    builder.AddAttribute(530, "class", "vk-col-6");
                    builder.AddMarkupContent(531, "<label>Nombre del Cajero</label> ");
                    builder.OpenElement(532, "input");
                    builder.AddAttribute(533, "type", "text");
                    builder.AddAttribute(534, "placeholder", "Ej: María Pérez");
                    builder.AddAttribute(535, "class", "vk-input");
                    builder.AddAttribute(536, "value", BindConverter.FormatValue(FormOpNombre));
                    builder.AddAttribute(537, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormOpNombre = valor, FormOpNombre));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(538, " ");
                    builder.OpenElement(539, "div");
                    builder.AddAttribute(540, "class", "vk-col-6");
                    builder.AddMarkupContent(541, "<label>Nombre de Caja</label> ");
                    builder.OpenElement(542, "input");
                    builder.AddAttribute(543, "type", "text");
                    builder.AddAttribute(544, "placeholder", "Ej: Caja 01");
                    builder.AddAttribute(545, "class", "vk-input");
                    builder.AddAttribute(546, "value", BindConverter.FormatValue(FormOpCaja));
                    builder.AddAttribute(547, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormOpCaja = valor, FormOpCaja));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(548, " ");

                    builder.OpenElement(549, "div");
                    builder.AddAttribute(550, "class", "vk-row");
                    builder.OpenElement(551, "div");
                    builder.AddAttribute(552, "class", "vk-col-6");
                    builder.AddMarkupContent(553, "<label>Usuario de Acceso</label> ");
                    builder.OpenElement(554, "input");
                    builder.AddAttribute(555, "type", "text");
                    builder.AddAttribute(556, "placeholder", "Ej: maria_caja1");
                    builder.AddAttribute(557, "class", "vk-input");
                    builder.AddAttribute(558, "value", BindConverter.FormatValue(FormOpUser));
                    builder.AddAttribute(559, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormOpUser = valor, FormOpUser));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(560, " ");
                    builder.OpenElement(561, "div");
                    builder.AddAttribute(562, "class", "vk-col-6");
                    builder.AddMarkupContent(563, "<label>PIN (6 dígitos)</label> ");
                    builder.OpenElement(564, "input");
                    builder.AddAttribute(565, "type", "tel");
                    // The browser caps the PIN at six characters, and GuardarOperador checks that
                    // all six are digits.
                    builder.AddAttribute(566, "maxlength", "6");
                    builder.AddAttribute(567, "placeholder", "123456");
                    builder.AddAttribute(568, "class", "vk-input");
                    builder.AddAttribute(569, "value", BindConverter.FormatValue(FormOpPin));
                    builder.AddAttribute(570, "onchange", EventCallback.Factory.CreateBinder(this, valor => FormOpPin = valor, FormOpPin));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(571, " ");

                    builder.OpenElement(572, "button");
                    builder.AddAttribute(573, "class", "vk-btn-primary");
                    builder.AddAttribute(574, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarOperador));
                    builder.AddAttribute(575, "disabled", GuardandoOperador);
                    builder.AddContent(576, GuardandoOperador ? "GUARDANDO..." : !OperadorEnEdicionId.HasValue ? "CREAR OPERADOR EN ESTA EMPRESA" : "ACTUALIZAR OPERADOR");
                    builder.CloseElement();
                    // Cancel edit appears only in edit mode; in create mode the form stays filled
                    // until it is saved.
                    if (OperadorEnEdicionId.HasValue)
                    {
                        builder.OpenElement(577, "button");
                        builder.AddAttribute(578, "class", "vk-btn-cancel");
                        builder.AddAttribute(579, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarEdicionOperador));
                        builder.AddMarkupContent(580, "Cancelar edición");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(581, "div");
                    builder.AddAttribute(582, "class", "vk-card");
                    builder.OpenElement(583, "h4");
                    builder.AddAttribute(584, "style", "margin:0 0 10px 0;");
                    builder.AddContent(585, "Cajeros Asignados a ");
                    // The null-conditional prints nothing when no company is active.
                    builder.AddContent(586, EmpresaActiva?.RazonSocial);
                    builder.CloseElement();
                    if (!OperadoresEmpresa.Any())
                    {
                        builder.AddMarkupContent(587, "<div class=\"vk-empty-msg\">Aún no has creado cajeros para esta empresa.</div>");
                    }
                    // Each op is a new variable per iteration, so the toggle, edit and delete
                    // lambdas each capture their own cashier.
                    foreach (var op in OperadoresEmpresa)
                    {
                        builder.OpenElement(588, "div");
                        builder.AddAttribute(589, "class", "vk-op-card");
                        builder.OpenElement(590, "div");
                        builder.AddAttribute(591, "class", "vk-op-top");
                        builder.OpenElement(592, "div");
                        builder.OpenElement(593, "strong");
                        builder.AddContent(594, op.IdentificadorCaja);
                        builder.AddContent(595, " - ");
                        builder.AddContent(596, op.NombreCajero);
                        builder.CloseElement();
                        builder.AddMarkupContent(597, " ");
                        builder.OpenElement(598, "div");
                        builder.AddAttribute(599, "class", "vk-log-meta");
                        builder.AddContent(600, "Usuario: ");
                        builder.OpenElement(601, "strong");
                        builder.AddContent(602, op.Username);
                        builder.CloseElement();
                        builder.AddContent(603, " | PIN: ");
                        builder.OpenElement(604, "strong");
                        builder.AddContent(605, op.PinAcceso);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(606, " ");
                        builder.OpenElement(607, "button");
                        builder.AddAttribute(608, "class", "vk-btn-toggle " + (op.Activo ? "activo" : "bloqueado"));
                        // The toggle flips Activo at once and saves it; a failed save flips it
                        // back (see AlternarEstadoOperador).
                        builder.AddAttribute(609, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AlternarEstadoOperador(op)));
                        builder.AddContent(610, op.Activo ? "ACTIVO" : "BLOQUEADO");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(611, " ");
                        builder.OpenElement(612, "div");
                        builder.AddAttribute(613, "class", "vk-emp-actions");
                        builder.AddAttribute(614, "style", "margin-top:8px; padding-top:8px;");
                        builder.OpenElement(615, "button");
                        builder.AddAttribute(616, "class", "vk-btn-edit");
                        builder.AddAttribute(617, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IniciarEdicionOperador(op)));
                        builder.AddMarkupContent(618, "✏\uFE0F Editar / Cambiar PIN");
                        builder.CloseElement();
                        builder.AddMarkupContent(619, " ");
                        builder.OpenElement(620, "button");
                        builder.AddAttribute(621, "class", "vk-btn-delete");
                        builder.AddAttribute(622, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarEliminacionOperador(op)));
                        builder.AddMarkupContent(623, "🗑\uFE0F Eliminar");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // ---------- Empresas ----------
                if (TabActual == "EMPRESAS")
                {
                    // Companies tab: a button that opens a blank company form, the delete-error
                    // banner, and one card per company.
                    builder.OpenElement(624, "button");
                    builder.AddAttribute(625, "class", "vk-btn-primary");
                    builder.AddAttribute(626, "style", "margin-bottom:14px;");
                    builder.AddAttribute(627, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IniciarNuevaEmpresa));
                    builder.AddMarkupContent(628, " + AGREGAR OTRA EMPRESA / CUENTA JURÍDICA ");
                    builder.CloseElement();
                    // Shows delete failures set by EliminarEmpresaConfirmado;
                    // ConfirmarEliminacionEmpresa clears it.
                    if (!string.IsNullOrEmpty(MensajeErrorEmpresa))
                    {
                        builder.OpenElement(629, "div");
                        builder.AddAttribute(630, "class", "vk-result-banner err");
                        builder.AddContent(631, MensajeErrorEmpresa);
                        builder.CloseElement();
                    }
                    foreach (var emp in MisEmpresas)
                    {
                        // Receptors are parsed once per company and used for both the count and
                        // the chips.
                        var receptores = emp.ObtenerReceptores();
                        builder.OpenElement(632, "div");
                        builder.AddAttribute(633, "class", "vk-card");
                        builder.OpenElement(634, "div");
                        builder.OpenElement(635, "strong");
                        builder.AddAttribute(636, "style", "font-size:15px;");
                        builder.AddContent(637, emp.RazonSocial);
                        builder.CloseElement();
                        builder.AddMarkupContent(638, " ");
                        builder.OpenElement(639, "div");
                        builder.AddAttribute(640, "class", "vk-log-meta");
                        builder.AddContent(641, "RIF: ");
                        builder.AddContent(642, emp.Rif);
                        builder.AddMarkupContent(643, " • Banco: ");
                        builder.AddContent(644, BancosVenezuela.ObtenerNombreCorto(emp.BancoReceptor));
                        builder.CloseElement();
                        builder.AddMarkupContent(645, " ");
                        builder.OpenElement(646, "div");
                        builder.AddAttribute(647, "class", "vk-log-meta");
                        builder.AddAttribute(648, "style", "margin-top:6px;");
                        builder.AddContent(649, "Receptores (");
                        builder.AddContent(650, receptores.Count);
                        builder.AddContent(651, "/");
                        builder.AddContent(652, MaxTelefonosBdv);
                        builder.AddContent(653, "):");
                        builder.CloseElement();
                        builder.AddMarkupContent(654, " ");
                        builder.OpenElement(655, "div");
                        builder.AddAttribute(656, "class", "vk-phone-chips");
                        builder.AddAttribute(657, "style", "margin-top:4px; margin-bottom:6px;");
                        foreach (var receptor in receptores)
                        {
                            builder.OpenElement(658, "span");
                            builder.AddAttribute(659, "class", "vk-phone-badge");
                            builder.AddMarkupContent(660, "📱 ");
                            builder.AddContent(661, receptor.TextoVisible);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(662, " ");
                        builder.OpenElement(663, "div");
                        builder.AddAttribute(664, "class", "vk-log-meta");
                        builder.AddContent(665, "API Key: ");
                        // A key longer than 10 characters shows its first 10 followed by eight
                        // bullets; a key of 10 characters or fewer is shown whole.
                        builder.AddContent(666, emp.BdvApiKey.Length > 10 ? emp.BdvApiKey.Substring(0, 10) + "••••••••" : emp.BdvApiKey);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(667, " ");
                        builder.OpenElement(668, "div");
                        builder.AddAttribute(669, "class", "vk-emp-actions");
                        builder.OpenElement(670, "button");
                        builder.AddAttribute(671, "class", "vk-btn-edit");
                        // Editing loads this company into the form, which then replaces the tabs
                        // until it is saved or cancelled.
                        builder.AddAttribute(672, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IniciarEdicionEmpresa(emp)));
                        builder.AddMarkupContent(673, "✏\uFE0F Editar / Teléfonos / API");
                        builder.CloseElement();
                        builder.AddMarkupContent(674, " ");
                        builder.OpenElement(675, "button");
                        builder.AddAttribute(676, "class", "vk-btn-delete");
                        builder.AddAttribute(677, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarEliminacionEmpresa(emp)));
                        builder.AddMarkupContent(678, "🗑\uFE0F Eliminar");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            // Closes the screen container; the modals below are drawn outside it.
            builder.CloseElement();

            // ---------- Modal: eliminar empresa ----------
            if (EmpresaAEliminar != null)
            {
                // Delete-company modal, drawn while EmpresaAEliminar is set. The close and cancel
                // buttons only clear that field, with no database call.
                builder.OpenElement(679, "div");
                builder.AddAttribute(680, "class", "vk-modal-overlay");
                builder.OpenElement(681, "div");
                builder.AddAttribute(682, "class", "vk-modal-content");
                builder.AddAttribute(683, "style", "border-color: #EF4444;");
                builder.OpenElement(684, "div");
                builder.AddAttribute(685, "class", "vk-modal-header");
                builder.AddMarkupContent(686, "<h3 style=\"color:#F87171;\">¿Eliminar empresa?</h3> ");
                builder.OpenElement(687, "button");
                builder.AddAttribute(688, "class", "vk-btn-close");
                builder.AddAttribute(689, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { EmpresaAEliminar = null; }));
                builder.AddMarkupContent(690, "✕");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(691, " ");
                builder.OpenElement(692, "p");
                builder.AddAttribute(693, "style", "font-size:13px; color:#CBD5E1; line-height:1.5; margin-top:0;");
                builder.AddMarkupContent(694, " Estás a punto de eliminar ");
                builder.OpenElement(695, "strong");
                builder.AddContent(696, EmpresaAEliminar.RazonSocial);
                builder.CloseElement();
                builder.AddContent(697, " (");
                builder.AddContent(698, EmpresaAEliminar.Rif);
                builder.AddMarkupContent(699, "). <br><br> Esta acción también eliminará los cajeros asignados y el historial de consultas de esta empresa. No se puede deshacer. ");
                builder.CloseElement();
                builder.AddMarkupContent(700, " ");
                builder.OpenElement(701, "div");
                builder.AddAttribute(702, "class", "vk-row");
                builder.AddAttribute(703, "style", "margin-top:16px; margin-bottom:0;");
                builder.OpenElement(704, "button");
                builder.AddAttribute(705, "class", "vk-btn-cancel-box");
                builder.AddAttribute(706, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { EmpresaAEliminar = null; }));
                builder.AddContent(707, "Cancelar");
                builder.CloseElement();
                builder.AddMarkupContent(708, " ");
                builder.OpenElement(709, "button");
                builder.AddAttribute(710, "class", "vk-btn-danger-confirm");
                // Only this button performs the delete. It is disabled while EliminandoEmpresa is
                // true, so a second click cannot send another request.
                builder.AddAttribute(711, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EliminarEmpresaConfirmado));
                builder.AddAttribute(712, "disabled", EliminandoEmpresa);
                builder.AddContent(713, EliminandoEmpresa ? "ELIMINANDO..." : "SÍ, ELIMINAR");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // ---------- Modal: eliminar cajero ----------
            if (OperadorAEliminar != null)
            {
                // Delete-cashier modal, following the same pattern with OperadorAEliminar. Its
                // text points to the ACTIVO / BLOQUEADO toggle as a reversible alternative.
                builder.OpenElement(714, "div");
                builder.AddAttribute(715, "class", "vk-modal-overlay");
                builder.OpenElement(716, "div");
                builder.AddAttribute(717, "class", "vk-modal-content");
                builder.AddAttribute(718, "style", "border-color: #EF4444;");
                builder.OpenElement(719, "div");
                builder.AddAttribute(720, "class", "vk-modal-header");
                builder.AddMarkupContent(721, "<h3 style=\"color:#F87171;\">¿Eliminar cajero?</h3> ");
                builder.OpenElement(722, "button");
                builder.AddAttribute(723, "class", "vk-btn-close");
                builder.AddAttribute(724, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OperadorAEliminar = null; }));
                builder.AddMarkupContent(725, "✕");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(726, " ");
                builder.OpenElement(727, "p");
                builder.AddAttribute(728, "style", "font-size:13px; color:#CBD5E1; line-height:1.5; margin-top:0;");
                builder.AddMarkupContent(729, " ¿Seguro que deseas eliminar a ");
                builder.OpenElement(730, "strong");
                builder.AddContent(731, OperadorAEliminar.NombreCajero);
                builder.CloseElement();
                builder.AddContent(732, " (");
                builder.AddContent(733, OperadorAEliminar.IdentificadorCaja);
                builder.AddMarkupContent(734, " — usuario: ");
                builder.OpenElement(735, "strong");
                builder.AddContent(736, OperadorAEliminar.Username);
                builder.CloseElement();
                builder.AddMarkupContent(737, ")? <br><br> Si solo quieres suspender su acceso temporalmente, puedes usar el botón ");
                builder.AddMarkupContent(738, "<strong>ACTIVO / BLOQUEADO</strong>. ");
                builder.CloseElement();
                builder.AddMarkupContent(739, " ");
                builder.OpenElement(740, "div");
                builder.AddAttribute(741, "class", "vk-row");
                builder.AddAttribute(742, "style", "margin-top:16px; margin-bottom:0;");
                builder.OpenElement(743, "button");
                builder.AddAttribute(744, "class", "vk-btn-cancel-box");
                builder.AddAttribute(745, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OperadorAEliminar = null; }));
                builder.AddContent(746, "Cancelar");
                builder.CloseElement();
                builder.AddMarkupContent(747, " ");
                builder.OpenElement(748, "button");
                builder.AddAttribute(749, "class", "vk-btn-danger-confirm");
                builder.AddAttribute(750, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EliminarOperadorConfirmado));
                builder.AddAttribute(751, "disabled", EliminandoOperador);
                builder.AddContent(752, EliminandoOperador ? "ELIMINANDO..." : "SÍ, ELIMINAR");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // ---------- Modal: guía por banco ----------
            if (MostrarModalAyuda)
            {
                // Help modal: a bank selector with only 0102 enabled, and that code's step-by-step
                // guide.
                builder.OpenElement(753, "div");
                builder.AddAttribute(754, "class", "vk-modal-overlay");
                builder.OpenElement(755, "div");
                builder.AddAttribute(756, "class", "vk-modal-content");
                builder.OpenElement(757, "div");
                builder.AddAttribute(758, "class", "vk-modal-header");
                builder.AddMarkupContent(759, "<h3>¿Qué banco quieres afiliar?</h3> ");
                builder.OpenElement(760, "button");
                builder.AddAttribute(761, "class", "vk-btn-close");
                builder.AddAttribute(762, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { MostrarModalAyuda = false; }));
                builder.AddMarkupContent(763, "✕");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(764, " ");
                builder.OpenElement(765, "div");
                builder.AddAttribute(766, "class", "vk-field");
                builder.AddMarkupContent(767, "<label>Selecciona tu entidad bancaria</label> ");
                builder.OpenElement(768, "select");
                builder.AddAttribute(769, "class", "vk-input");
                builder.AddAttribute(770, "value", BindConverter.FormatValue(BancoAyudaSeleccionado));
                builder.AddAttribute(771, "onchange", EventCallback.Factory.CreateBinder(this, valor => BancoAyudaSeleccionado = valor, BancoAyudaSeleccionado));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(772, "option");
                builder.AddAttribute(773, "value", "0102");
                builder.AddContent(774, "0102 - Banco de Venezuela (BDV)");
                builder.CloseElement();
                builder.AddMarkupContent(775, " ");
                builder.OpenElement(776, "option");
                builder.AddAttribute(777, "value", "0134");
                builder.AddAttribute(778, "disabled");
                builder.AddMarkupContent(779, "0134 - Banesco (Próximamente)");
                builder.CloseElement();
                builder.AddMarkupContent(780, " ");
                builder.OpenElement(781, "option");
                builder.AddAttribute(782, "value", "0105");
                builder.AddAttribute(783, "disabled");
                builder.AddMarkupContent(784, "0105 - Banco Mercantil (Próximamente)");
                builder.CloseElement();
                builder.AddMarkupContent(785, " ");
                builder.OpenElement(786, "option");
                builder.AddAttribute(787, "value", "0191");
                builder.AddAttribute(788, "disabled");
                builder.AddMarkupContent(789, "0191 - BNC (Próximamente)");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (BancoAyudaSeleccionado == "0102")
                {
                    // GuiaBdvHtml is a constant added as raw markup, so its HTML and image paths
                    // are inserted as written.
                    builder.AddMarkupContent(790, GuiaBdvHtml);
                }
                builder.OpenElement(791, "button");
                builder.AddAttribute(792, "class", "vk-btn-primary");
                builder.AddAttribute(793, "style", "margin-top:14px;");
                // Both buttons only hide the modal. The bank chosen here does not change
                // FormEmpresaBanco.
                builder.AddAttribute(794, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { MostrarModalAyuda = false; }));
                builder.AddMarkupContent(795, " ENTENDIDO, VOLVER AL REGISTRO ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The style block is emitted on every render as the last node. Its selectors are not
            // scoped, so rules such as the bare label selector apply to the whole document while
            // the panel is shown.
            builder.AddMarkupContent(796, EstilosPanel);
        }

        /// <summary>
        /// Without a logged-in master, meaning AppState.MaestroId is null, the page redirects to
        /// the root and loads nothing. Otherwise it loads the companies, which in turn loads the
        /// active company's cashiers and audit rows.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (AppState.MaestroId == null)
            {
                Nav.NavigateTo("/", forceLoad: false);
                return;
            }
            await CargarEmpresas();
        }

        /// <summary>
        /// Switches the tab, closes the export menu and clears its warning. Only Monitor reloads
        /// data; the other tabs show what was last loaded.
        /// </summary>
        private async Task CambiarTab(string nuevaTab)
        {
            TabActual = nuevaTab;
            MostrarMenuExportar = false;
            AvisoExportacion = "";
            if (nuevaTab == "MONITOR")
            {
                await CargarConsultasEmpresa();
            }
        }

        private void AbrirModalAyuda()
        {
            // The help modal opens preset to the bank already chosen in the company form.
            BancoAyudaSeleccionado = FormEmpresaBanco;
            MostrarModalAyuda = true;
        }

        // ==========================================
        // MANEJO DE MÚLTIPLES TELÉFONOS (MÁXIMO 5)
        // ==========================================
        private void AgregarTelefonoReceptor()
        {
            // Validates the typed phone and adds it to FormReceptores, or relabels it when the
            // number is already listed, then clears both inputs. It is called by the add button
            // and by GuardarEmpresa. On a full list or a malformed number it only sets
            // MensajeFeedback and leaves both inputs as typed.
            MensajeFeedback = "";
            if (FormReceptores.Count >= MaxTelefonosBdv)
            {
                MensajeFeedback = $"Solo puedes agregar hasta {MaxTelefonosBdv} teléfonos receptores.";
                return;
            }

            // Trimmed before the checks, so surrounding spaces are accepted: " 04121234567 "
            // passes as 04121234567.
            string numeroLimpio = (FormTelefonoInput ?? "").Trim();
            // Commas and vertical bars are removed before trimming: "Caja, 2|" becomes "Caja 2".
            string etiquetaLimpia = (FormEtiquetaInput ?? "").Replace(",", "").Replace("|", "").Trim();

            // The number must have exactly 11 characters, all digits. char.IsDigit also accepts
            // decimal digits from other Unicode scripts.
            if (numeroLimpio.Length != 11 || !numeroLimpio.All(char.IsDigit))
            {
                MensajeFeedback = "El teléfono receptor debe tener exactamente 11 dígitos numéricos (Ej: 04121234567).";
                return;
            }

            // Verificar que no esté repetido
            if (FormReceptores.Any(x => x.Numero == numeroLimpio))
            {
                // A repeated number keeps its single entry and takes the new label, so this path
                // never creates duplicate numbers.
                var existente = FormReceptores.FirstOrDefault(x => x.Numero == numeroLimpio);
                if (existente != null) existente.Etiqueta = etiquetaLimpia;
            }
            else
            {
                FormReceptores.Add(new TelefonoReceptorItem
                {
                    Numero = numeroLimpio,
                    Etiqueta = etiquetaLimpia
                });
            }

            // Limpiar inputs para el siguiente teléfono
            FormTelefonoInput = "";
            // Both inputs are cleared only after a successful add or relabel.
            FormEtiquetaInput = "";
        }

        private void EditarReceptorEnFormulario(TelefonoReceptorItem rec)
        {
            // Moves the entry back into the inputs and drops it from the list. Until it is added
            // again the counter is one lower, and GuardarEmpresa re-adds whatever valid number is
            // still in the input.
            FormTelefonoInput = rec.Numero;
            FormEtiquetaInput = rec.Etiqueta;
            FormReceptores.Remove(rec);
        }

        private void QuitarTelefonoReceptor(TelefonoReceptorItem rec)
        {
            // Removes the exact instance that the button captured.
            FormReceptores.Remove(rec);
        }

        private void SincronizarReceptoresEmpresaActiva()
        {
            // Rebuilds the receptors from EmpresaActiva, or uses an empty list when no company is
            // active. The current destination is kept if it is still listed; otherwise it becomes
            // the first receptor's number, or an empty string that verification then rejects.
            ReceptoresEmpresaActiva = EmpresaActiva?.ObtenerReceptores() ?? new List<TelefonoReceptorItem>();
            if (!ReceptoresEmpresaActiva.Any(x => x.Numero == VerifTelefonoDestino))
            {
                VerifTelefonoDestino = ReceptoresEmpresaActiva.FirstOrDefault()?.Numero ?? "";
            }
        }

        /// <summary>
        /// Resets every company form field and opens the form in create mode. FormReceptores gets a
        /// new list, so no earlier list is changed.
        /// </summary>
        private void IniciarNuevaEmpresa()
        {
            MostrarMenuExportar = false;
            EmpresaEnEdicionId = null;
            FormEmpresaBanco = "0102";
            FormEmpresaNombre = "";
            FormEmpresaRif = "";
            FormTelefonoInput = "";
            FormEtiquetaInput = "";
            FormReceptores = new List<TelefonoReceptorItem>();
            FormEmpresaApiKey = "";
            MensajeFeedback = "";
            MostrarFormularioEmpresa = true;
        }

        /// <summary>
        /// Opens the form in edit mode, prefilled from emp, with its receptors parsed by
        /// ObtenerReceptores. Nothing is written until GuardarEmpresa runs.
        /// </summary>
        private void IniciarEdicionEmpresa(VkEmpresa emp)
        {
            MostrarMenuExportar = false;
            EmpresaEnEdicionId = emp.Id;
            FormEmpresaBanco = emp.BancoReceptor;
            FormEmpresaNombre = emp.RazonSocial;
            FormEmpresaRif = emp.Rif;
            FormTelefonoInput = "";
            FormEtiquetaInput = "";
            FormReceptores = emp.ObtenerReceptores();
            FormEmpresaApiKey = emp.BdvApiKey;
            MensajeFeedback = "";
            MostrarFormularioEmpresa = true;
        }

        /// <summary>
        /// Closes the form without saving. The fields keep their values, but the next create or
        /// edit resets them all.
        /// </summary>
        private void CancelarFormularioEmpresa()
        {
            MostrarFormularioEmpresa = false;
            EmpresaEnEdicionId = null;
            MensajeFeedback = "";
        }

        /// <summary>
        /// Saves the company form. A number still in the phone input is validated and added first;
        /// then a name, at least one receptor and an API key are required. Create inserts a new
        /// VkEmpresa with ModoProduccion and Activa set to true, while edit updates the matching
        /// MisEmpresas entry. On success the form closes and CargarEmpresas reloads everything; on
        /// an exception the message is shown and the form stays open.
        /// </summary>
        private async Task GuardarEmpresa()
        {
            MensajeFeedback = "";

            // Si el maestro escribió un teléfono pero no lo agregó aún, se agrega automáticamente antes de guardar
            if (!string.IsNullOrWhiteSpace(FormTelefonoInput))
            {
                // A typed but not yet added number must be valid even when the list is full. With
                // room left it goes through AgregarTelefonoReceptor; with five already listed it
                // stays in the input and is not saved.
                string numLimpio = FormTelefonoInput.Trim();
                if (numLimpio.Length != 11 || !numLimpio.All(char.IsDigit))
                {
                    MensajeFeedback = "El teléfono escrito debe tener exactamente 11 dígitos numéricos.";
                    return;
                }
                if (FormReceptores.Count < MaxTelefonosBdv)
                {
                    AgregarTelefonoReceptor();
                }
            }

            // Only name, receptors and key are required here; the RIF may be empty.
            if (string.IsNullOrWhiteSpace(FormEmpresaNombre) || !FormReceptores.Any() || string.IsNullOrWhiteSpace(FormEmpresaApiKey))
            {
                MensajeFeedback = "Completa el nombre, al menos un teléfono receptor de 11 dígitos y el X-API-Key.";
                return;
            }

            // The receptor list is serialized once and used by both branches for the
            // TelefonoDestino column.
            string telefonosFinales = VkEmpresa.SerializarReceptores(FormReceptores);

            // Set before the first await so the button shows GUARDANDO while the request runs. The
            // finally block resets it on every path.
            Guardando = true;
            try
            {
                if (!EmpresaEnEdicionId.HasValue)
                {
                    // MaestroId uses the null-forgiving operator; OnInitializedAsync has already
                    // redirected away when it is null.
                    var nuevaEmpresa = new VkEmpresa
                    {
                        MaestroId = AppState.MaestroId!.Value,
                        BancoReceptor = FormEmpresaBanco,
                        RazonSocial = FormEmpresaNombre.Trim(),
                        Rif = FormEmpresaRif.Trim().ToUpper(),
                        TelefonoDestino = telefonosFinales,
                        BdvApiKey = FormEmpresaApiKey.Trim(),
                        ModoProduccion = true,
                        Activa = true
                    };
                    await SupabaseClient.From<VkEmpresa>().Insert(nuevaEmpresa);
                }
                else
                {
                    // If the id is no longer in MisEmpresas, no update is sent, and the form still
                    // closes below.
                    var empresaExistente = MisEmpresas.FirstOrDefault(x => x.Id == EmpresaEnEdicionId.Value);
                    if (empresaExistente != null)
                    {
                        empresaExistente.BancoReceptor = FormEmpresaBanco;
                        empresaExistente.RazonSocial = FormEmpresaNombre.Trim();
                        empresaExistente.Rif = FormEmpresaRif.Trim().ToUpper();
                        empresaExistente.TelefonoDestino = telefonosFinales;
                        empresaExistente.BdvApiKey = FormEmpresaApiKey.Trim();
                        await SupabaseClient.From<VkEmpresa>().Update(empresaExistente);
                    }
                }

                MostrarFormularioEmpresa = false;
                EmpresaEnEdicionId = null;
                // After the reload, the selection stays on the previously active company if there
                // was one. On first setup, the only company becomes active.
                await CargarEmpresas();
            }
            catch (Exception ex)
            {
                MensajeFeedback = "Error al guardar empresa: " + ex.Message;
            }
            finally { Guardando = false; }
        }

        /// <summary>
        /// Clears any earlier delete error and opens the confirmation modal; nothing is deleted
        /// yet.
        /// </summary>
        private void ConfirmarEliminacionEmpresa(VkEmpresa emp)
        {
            MensajeErrorEmpresa = "";
            EmpresaAEliminar = emp;
        }

        /// <summary>
        /// Deletes EmpresaAEliminar by Id. If the deleted company was active, the selection is
        /// cleared both locally and in AppState, so CargarEmpresas falls back to the first
        /// remaining company. On failure the modal still closes, and the error appears on the
        /// Empresas tab.
        /// </summary>
        private async Task EliminarEmpresaConfirmado()
        {
            if (EmpresaAEliminar == null) return;
            EliminandoEmpresa = true;
            try
            {
                // The Id is copied to a local before the await, so the delete filter and the
                // active-company check below both use the same value.
                var idEliminada = EmpresaAEliminar.Id;
                await SupabaseClient.From<VkEmpresa>()
                    .Where(x => x.Id == idEliminada)
                    .Delete();

                if (EmpresaActiva?.Id == idEliminada)
                {
                    EmpresaActiva = null;
                    AppState.EmpresaSeleccionadaId = null;
                }

                EmpresaAEliminar = null;
                await CargarEmpresas();
            }
            catch (Exception ex)
            {
                EmpresaAEliminar = null;
                MensajeErrorEmpresa = "No se pudo eliminar la empresa: " + ex.Message;
            }
            finally { EliminandoEmpresa = false; }
        }

        // ==========================================
        // GESTIÓN DE CAJEROS (USUARIOS OPERATIVOS)
        // ==========================================
        private void IniciarEdicionOperador(VkUsuarioOperativo op)
        {
            // Loads op into the cashier form and switches it to edit mode. Nothing is saved until
            // GuardarOperador runs.
            MensajeOperador = "";
            OperadorEnEdicionId = op.Id;
            FormOpNombre = op.NombreCajero;
            FormOpCaja = op.IdentificadorCaja;
            FormOpUser = op.Username;
            FormOpPin = op.PinAcceso;
        }

        private void CancelarEdicionOperador()
        {
            // Leaves edit mode and clears the form and its message. It also runs after a save,
            // after deleting the cashier being edited, and when the active company changes.
            OperadorEnEdicionId = null;
            MensajeOperador = "";
            FormOpNombre = "";
            FormOpCaja = "";
            FormOpUser = "";
            FormOpPin = "";
        }

        /// <summary>
        /// Validates the form, then creates a cashier for the active company or updates the one
        /// being edited, resets the form and reloads OperadoresEmpresa. Without an active company
        /// it returns without any message.
        /// </summary>
        private async Task GuardarOperador()
        {
            MensajeOperador = "";
            if (EmpresaActiva == null) return;

            // The trimmed PIN must be exactly six digits: "12345 " fails with five, " 123456"
            // passes.
            if (string.IsNullOrWhiteSpace(FormOpNombre) || string.IsNullOrWhiteSpace(FormOpUser) || FormOpPin.Trim().Length != 6 || !FormOpPin.Trim().All(char.IsDigit))
            {
                MensajeOperador = "Completa el nombre, usuario y un PIN exacto de 6 dígitos.";
                return;
            }

            GuardandoOperador = true;
            try
            {
                if (!OperadorEnEdicionId.HasValue)
                {
                    // An empty Caja field defaults to Caja Principal. The username is trimmed and
                    // lower-cased, so "User_01" is stored as "user_01".
                    var nuevoOp = new VkUsuarioOperativo
                    {
                        EmpresaId = EmpresaActiva.Id,
                        NombreCajero = FormOpNombre.Trim(),
                        IdentificadorCaja = string.IsNullOrWhiteSpace(FormOpCaja) ? "Caja Principal" : FormOpCaja.Trim(),
                        Username = FormOpUser.Trim().ToLower(),
                        PinAcceso = FormOpPin.Trim(),
                        Activo = true
                    };
                    await SupabaseClient.From<VkUsuarioOperativo>().Insert(nuevoOp);
                }
                else
                {
                    // Edits are applied to the cached cashier in OperadoresEmpresa; if it is
                    // missing, no request is sent.
                    var opExistente = OperadoresEmpresa.FirstOrDefault(x => x.Id == OperadorEnEdicionId.Value);
                    if (opExistente != null)
                    {
                        opExistente.NombreCajero = FormOpNombre.Trim();
                        opExistente.IdentificadorCaja = string.IsNullOrWhiteSpace(FormOpCaja) ? "Caja Principal" : FormOpCaja.Trim();
                        opExistente.Username = FormOpUser.Trim().ToLower();
                        opExistente.PinAcceso = FormOpPin.Trim();
                        await SupabaseClient.From<VkUsuarioOperativo>().Update(opExistente);
                    }
                }

                CancelarEdicionOperador();
                await CargarOperadoresEmpresa();
            }
            catch (Exception ex)
            {
                // PostgreSQL reports a unique violation with code 23505 and the words duplicate
                // key, and either marker is read as a username already in use. Any other failure
                // gets a generic connection message.
                if (ex.Message.Contains("23505") || ex.Message.Contains("duplicate key"))
                {
                    MensajeOperador = "Nombre de usuario ya existe, intenta con otro.";
                }
                else
                {
                    MensajeOperador = "No se pudo guardar el cajero. Verifica tu conexión e intenta nuevamente.";
                }
            }
            finally { GuardandoOperador = false; }
        }

        /// <summary>
        /// Flips Activo before saving so the button changes at once. If the update throws, the flag
        /// is flipped back and an error is shown.
        /// </summary>
        private async Task AlternarEstadoOperador(VkUsuarioOperativo op)
        {
            op.Activo = !op.Activo;
            try
            {
                await SupabaseClient.From<VkUsuarioOperativo>().Update(op);
            }
            catch
            {
                op.Activo = !op.Activo;
                MensajeOperador = "No se pudo cambiar el estado del cajero. Verifica tu conexión e intenta nuevamente.";
            }
        }

        private void ConfirmarEliminacionOperador(VkUsuarioOperativo op)
        {
            // Clears the previous message and opens the confirmation modal for op.
            MensajeOperador = "";
            OperadorAEliminar = op;
        }

        /// <summary>
        /// Deletes the cashier, leaves edit mode if that cashier was being edited, and reloads the
        /// list. PostgreSQL code 23503, or the words foreign key, is read as the cashier having
        /// audit rows, and the message suggests blocking instead of deleting.
        /// </summary>
        private async Task EliminarOperadorConfirmado()
        {
            if (OperadorAEliminar == null) return;
            EliminandoOperador = true;
            try
            {
                var idEliminado = OperadorAEliminar.Id;
                await SupabaseClient.From<VkUsuarioOperativo>()
                    .Where(x => x.Id == idEliminado)
                    .Delete();

                if (OperadorEnEdicionId == idEliminado)
                {
                    CancelarEdicionOperador();
                }
                OperadorAEliminar = null;
                await CargarOperadoresEmpresa();
            }
            catch (Exception ex)
            {
                OperadorAEliminar = null;
                if (ex.Message.Contains("23503") || ex.Message.Contains("foreign key"))
                {
                    MensajeOperador = "Este cajero ya tiene pagos verificados en el historial. Para conservar tu auditoría, usa el botón BLOQUEADO en lugar de eliminarlo.";
                }
                else
                {
                    MensajeOperador = "No se pudo eliminar el cajero. Verifica tu conexión e intenta nuevamente.";
                }
            }
            finally { EliminandoOperador = false; }
        }

        /// <summary>
        /// Handles the monitor date input. A value that does not parse changes nothing and reloads
        /// nothing. A date older than ten days is raised to the limit with a warning, while a
        /// future date silently becomes today; picking twelve days back, for example, sets
        /// FechaMonitor to ten days back. The audit rows are then reloaded for the stored date.
        /// </summary>
        private async Task CambiarFechaMonitor(ChangeEventArgs e)
        {
            AvisoFechaMonitor = "";
            AvisoExportacion = "";
            MostrarMenuExportar = false;

            if (DateTime.TryParse(e.Value?.ToString(), out var fecha))
            {
                var limiteMinimo = DateTime.Today.AddDays(-10);
                if (fecha.Date < limiteMinimo)
                {
                    FechaMonitor = limiteMinimo;
                    AvisoFechaMonitor = $"El límite máximo de consulta histórica es de 10 días atrás ({limiteMinimo:dd/MM/yyyy}).";
                }
                else if (fecha.Date > DateTime.Today)
                {
                    FechaMonitor = DateTime.Today;
                }
                else
                {
                    FechaMonitor = fecha.Date;
                }
                await CargarConsultasEmpresa();
            }
        }

        /// <summary>
        /// Returns the monitor to today, clearing both warnings and the menu, and reloads.
        /// </summary>
        private async Task VolverAHoyMonitor()
        {
            AvisoFechaMonitor = "";
            AvisoExportacion = "";
            MostrarMenuExportar = false;
            FechaMonitor = DateTime.Today;
            await CargarConsultasEmpresa();
        }

        /// <summary>
        /// Reloads the audit rows for the current FechaMonitor.
        /// </summary>
        private async Task RefrescarMonitor()
        {
            AvisoExportacion = "";
            MostrarMenuExportar = false;
            await CargarConsultasEmpresa();
        }

        /// <summary>
        /// Exports every row in ConsultasDelDia, of all states and not only approvals, under a
        /// title carrying FechaMonitor. An empty day gives a warning instead, and nothing happens
        /// without an active company.
        /// </summary>
        private async Task DescargarCsvMaestro()
        {
            MostrarMenuExportar = false;
            AvisoExportacion = "";
            if (EmpresaActiva == null) return;
            if (!ConsultasDelDia.Any())
            {
                AvisoExportacion = "No hay registros en esta fecha para exportar.";
                return;
            }
            await ExportService.ExportarCsvAsync(EmpresaActiva.RazonSocial, $"Cierre General ({FechaMonitor:dd/MM/yyyy})", ConsultasDelDia);
        }

        private async Task DescargarPdfMaestro()
        {
            MostrarMenuExportar = false;
            AvisoExportacion = "";
            if (EmpresaActiva == null) return;
            if (!ConsultasDelDia.Any())
            {
                AvisoExportacion = "No hay registros en esta fecha para exportar.";
                return;
            }
            // The PDF variant also passes the company RIF for the report header.
            await ExportService.ExportarPdfAsync(EmpresaActiva.RazonSocial, EmpresaActiva.Rif, $"Cierre General ({FechaMonitor:dd/MM/yyyy})", ConsultasDelDia);
        }

        /// <summary>
        /// Loads the master's companies and resolves the active one: the id remembered in AppState
        /// if it is still present, otherwise the first. The choice is written back to AppState and
        /// the receptors are synced; then cashiers and audit rows load in sequence. With no
        /// companies, every dependent list is cleared and EmpresaActiva becomes null, which makes
        /// BuildRenderTree show the company form.
        /// </summary>
        private async Task CargarEmpresas()
        {
            // The filter on AppState.MaestroId is part of the query, so only this master's
            // companies are returned.
            var resp = await SupabaseClient.From<VkEmpresa>().Where(x => x.MaestroId == AppState.MaestroId).Get();
            MisEmpresas = resp.Models;

            if (MisEmpresas.Any())
            {
                EmpresaActiva = MisEmpresas.FirstOrDefault(x => x.Id == AppState.EmpresaSeleccionadaId) ?? MisEmpresas.First();
                AppState.EmpresaSeleccionadaId = EmpresaActiva.Id;
                SincronizarReceptoresEmpresaActiva();

                await CargarOperadoresEmpresa();
                await CargarConsultasEmpresa();
            }
            else
            {
                EmpresaActiva = null;
                ReceptoresEmpresaActiva.Clear();
                OperadoresEmpresa.Clear();
                ConsultasDelDia.Clear();
            }
        }

        private async Task CambiarEmpresaActiva(ChangeEventArgs e)
        {
            // The values come from the selector options, which are the Ids of MisEmpresas; a value
            // that does not parse is ignored.
            if (Guid.TryParse(e.Value?.ToString(), out var empId))
            {
                EmpresaActiva = MisEmpresas.FirstOrDefault(x => x.Id == empId);
                if (EmpresaActiva != null)
                {
                    // Remembers the choice in AppState, closes the export menu, resyncs the
                    // receptors, drops any cashier edit left from the previous company, then
                    // reloads this company's cashiers and audit rows.
                    AppState.EmpresaSeleccionadaId = EmpresaActiva.Id;
                    MostrarMenuExportar = false;
                    AvisoExportacion = "";
                    SincronizarReceptoresEmpresaActiva();
                    CancelarEdicionOperador();
                    await CargarOperadoresEmpresa();
                    await CargarConsultasEmpresa();
                }
            }
        }

        // ==========================================
        // LÓGICA DE VERIFICACIÓN INDIVIDUAL MAESTRO (CON SELECCIÓN DE DESTINO)
        // ==========================================
        private async Task VerificarPagoComoMaestro()
        {
            // Requires a selected receptor, a cédula, a payer phone of exactly 11 characters (only
            // the length is checked), a reference and a positive amount. Otherwise the banner
            // shows ERROR and the bank is not called.
            if (EmpresaActiva == null || string.IsNullOrWhiteSpace(VerifTelefonoDestino) || string.IsNullOrWhiteSpace(VerifCedula) || VerifTelefono.Length != 11 || string.IsNullOrWhiteSpace(VerifReferencia) || VerifMonto == null || VerifMonto <= 0)
            {
                EstadoVerificacion = "ERROR";
                MensajeVerificacion = "Selecciona el teléfono receptor y completa cédula, teléfono del pagador (11 dígitos), referencia y monto.";
                return;
            }

            // Set before the first await so the button is disabled and relabelled during the
            // query. Clearing EstadoVerificacion hides the previous banner.
            ConsultandoBanco = true;
            EstadoVerificacion = "";
            try
            {
                // The date text is yyyy-MM-dd, used both in the duplicate lookup and as the stored
                // FechaPago, so the two compare equal strings.
                string fechaStr = VerifFecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                // V with " 12345678 " gives V12345678.
                string cedulaOriginal = VerifLetra + VerifCedula.Trim();
                string telefonoOriginal = VerifTelefono.Trim();

                // With VerifEsUbii set, the query identity, phone and bank switch to the fixed
                // constants. The original values are kept for the audit row.
                string cedulaConsulta = VerifEsUbii ? UbiiRif : cedulaOriginal;
                string telefonoConsulta = VerifEsUbii ? UbiiTelefono : telefonoOriginal;
                string bancoConsulta = VerifEsUbii ? UbiiBanco : VerifBanco;

                // Looks for an APROBADO audit row of this company with the same bank, trimmed
                // reference and payment date. A match ends with DUPLICADO before any bank call and
                // without writing an audit row, and the finally block still clears
                // ConsultandoBanco on this early return.
                var duplicado = (await SupabaseClient.From<VkAuditoriaConsulta>()
                    .Where(x => x.EmpresaId == EmpresaActiva.Id && x.BancoOrigen == bancoConsulta && x.Referencia == VerifReferencia.Trim() && x.FechaPago == fechaStr && x.EstadoInterno == "APROBADO")
                    .Get()).Models.FirstOrDefault();

                if (duplicado != null)
                {
                    EstadoVerificacion = "DUPLICADO";
                    MensajeVerificacion = $"Este pago ya fue verificado previamente por: {duplicado.VerificadoPorNombre}.";
                    return;
                }

                // Queries the bank with the company's API key and ModoProduccion flag, the
                // selected receptor, and the payer data, replaced when VerifEsUbii is set.
                var res = await BdvService.ConsultarPagoBdvAsync(EmpresaActiva.BdvApiKey, VerifTelefonoDestino, cedulaConsulta, telefonoConsulta, VerifReferencia, VerifFecha, VerifMonto.Value, bancoConsulta, EmpresaActiva.ModoProduccion);
                // The service's ERROR_CONTRATO is shown as ERROR, with the missing-data banner
                // title. The audit row below still stores the raw state from the service.
                EstadoVerificacion = res.Estado == "ERROR_CONTRATO" ? "ERROR" : res.Estado;
                MensajeVerificacion = res.Mensaje;

                // Finds the selected receptor so its TextoCortoAuditoria can be stored; if none
                // matches, the bare number is stored instead.
                var receptorSeleccionado = ReceptoresEmpresaActiva.FirstOrDefault(x => x.Numero == VerifTelefonoDestino);

                // One audit row is written per bank query, whatever the result. A null OperadorId
                // and a VerificadoPorNombre of Maestro plus the master's name mark it as the
                // master's own check. FechaHoraConsulta is UTC, and CargarConsultasEmpresa later
                // compares it by local date.
                var registro = new VkAuditoriaConsulta
                {
                    EmpresaId = EmpresaActiva.Id,
                    OperadorId = null,
                    VerificadoPorNombre = "Maestro (" + AppState.NombreMaestro + ")",
                    FechaHoraConsulta = DateTime.UtcNow,
                    TelefonoDestino = receptorSeleccionado?.TextoCortoAuditoria ?? VerifTelefonoDestino,
                    CedulaPagador = cedulaOriginal,
                    TelefonoPagador = telefonoOriginal,
                    Referencia = VerifReferencia.Trim(),
                    FechaPago = fechaStr,
                    Importe = VerifMonto.Value,
                    ImporteTexto = res.ImporteTexto,
                    BancoOrigen = bancoConsulta,
                    CodigoBdv = res.CodigoBdv,
                    MensajeBdv = res.Mensaje,
                    EstatusHttp = res.Status,
                    EstadoInterno = res.Estado
                };

                // If this insert throws, the catch replaces the bank's result banner with an ERROR
                // message.
                await SupabaseClient.From<VkAuditoriaConsulta>().Insert(registro);

                // Only a successful query clears the payment fields. The letter, origin bank and
                // receptor stay set for the next payment.
                if (res.Exito)
                {
                    VerifCedula = ""; VerifTelefono = ""; VerifReferencia = ""; VerifMonto = null; VerifFecha = DateTime.Today; VerifEsUbii = false;
                }

                // Reloads so the new row appears in the monitor for the current FechaMonitor.
                await CargarConsultasEmpresa();
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the bank call or the insert becomes an ERROR
                // banner carrying its message.
                EstadoVerificacion = "ERROR";
                MensajeVerificacion = "No se pudo completar la verificación: " + ex.Message;
            }
            finally { ConsultandoBanco = false; }
        }

        // ==========================================
        // CARGAS DE DATOS DEL MONITOR
        // ==========================================
        private async Task CargarOperadoresEmpresa()
        {
            // Loads the active company's cashiers. With no active company the list is left as it
            // was.
            if (EmpresaActiva == null) return;
            var resp = await SupabaseClient.From<VkUsuarioOperativo>().Where(x => x.EmpresaId == EmpresaActiva.Id).Get();
            OperadoresEmpresa = resp.Models;
        }

        private async Task CargarConsultasEmpresa()
        {
            if (EmpresaActiva == null) return;
            // Fetches every audit row of the active company, then filters in memory by the local
            // date of FechaHoraConsulta. A row must fall on FechaMonitor and be no older than ten
            // days before today. A row stored near midnight UTC can therefore count toward the
            // neighbouring local day.
            var resp = await SupabaseClient.From<VkAuditoriaConsulta>().Where(x => x.EmpresaId == EmpresaActiva.Id).Get();

            var limiteMinimo = DateTime.Today.AddDays(-10);

            ConsultasDelDia = resp.Models
                .Where(x => x.FechaHoraConsulta.ToLocalTime().Date == FechaMonitor.Date
                         && x.FechaHoraConsulta.ToLocalTime().Date >= limiteMinimo)
                .ToList();
        }

        /// <summary>
        /// Clears the session in AppState before navigating to the root page, where the page would
        /// redirect anyway without a MaestroId.
        /// </summary>
        private void Salir()
        {
            AppState.CerrarSesion();
            Nav.NavigateTo("/", forceLoad: false);
        }

        // ==========================================
        // CONTENIDO ESTÁTICO DE LA VISTA
        // ==========================================
        private const string GuiaBdvHtml =
            "<div class=\"vk-help-gallery\">" +
            "<div class=\"vk-help-step\"><span>Paso 1: Ingresa a BDVenLínea Empresa → Administrador de Perfiles → Perfil Empresa → Gestión de Productos</span> " +
            "<img src=\"images/ayuda-bdv-1.jpg\" alt=\"Paso 1 BDV\" class=\"vk-help-img\"></div> " +
            "<div class=\"vk-help-step\"><span>Paso 2: En Gestión de Productos, selecciona <strong>API Conciliación Automática</strong></span> " +
            "<img src=\"images/ayuda-bdv-2.jpg\" alt=\"Paso 2 BDV\" class=\"vk-help-img\"></div> " +
            "<div class=\"vk-help-step\"><span>Paso 3: Selecciona <strong>Afiliación API Conciliación Automática</strong></span> " +
            "<img src=\"images/ayuda-bdv-3.jpg\" alt=\"Paso 3 BDV\" class=\"vk-help-img\"></div> " +
            "<div class=\"vk-help-step\"><span>Paso 4: Llena el formulario con tus datos y acepta los Términos y Condiciones de uso</span> " +
            "<img src=\"images/ayuda-bdv-4.jpg\" alt=\"Paso 4 BDV\" class=\"vk-help-img\"></div> " +
            "<div class=\"vk-help-step\"><span>Paso 5: Presiona <strong>Ver API</strong>, cópiala y pégala en ValnoRio</span> " +
            "<img src=\"images/ayuda-bdv-5.jpg\" alt=\"Paso 5 BDV\" class=\"vk-help-img\"></div>" +
            "</div>";

        /// <summary>
        /// Page styles with a dark palette and a green accent. The vk-log-status rules for
        /// APROBADO, DUPLICADO and NO_EXISTE pair with the EstadoInterno values that the history
        /// uses as class names, and vk-ubii-box.checked follows the VerifEsUbii checkbox.
        /// </summary>
        private const string EstilosPanel = """
            <style>
                .vk-screen {
                    background: #070A0E;
                    color: #F8FAFC;
                    min-height: 100vh;
                    padding: 14px;
                    font-family: system-ui, sans-serif;
                }

                .vk-topbar {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    background: #111722;
                    padding: 12px 14px;
                    border-radius: 12px;
                    border-bottom: 2px solid #00E676;
                    margin-bottom: 14px;
                }

                .vk-brand-mini {
                    font-size: 10px;
                    font-weight: 800;
                    color: #00E676;
                    letter-spacing: 1.2px;
                }

                .vk-welcome-title {
                    margin: 4px 0 0 0;
                    font-size: 16px;
                    color: #FFFFFF;
                }

                .vk-company-selector {
                    background: #070A0E;
                    color: #FFFFFF;
                    border: 1px solid #26334D;
                    padding: 6px 10px;
                    border-radius: 8px;
                    font-weight: 700;
                    font-size: 14px;
                    margin-top: 6px;
                    width: 100%;
                }

                .vk-btn-logout {
                    background: #1E293B;
                    color: #F87171;
                    border: none;
                    padding: 8px 12px;
                    border-radius: 8px;
                    font-weight: 700;
                    font-size: 12px;
                }

                .vk-onboarding-card, .vk-card {
                    background: #111722;
                    border: 1px solid #1E293B;
                    border-radius: 14px;
                    padding: 16px;
                    margin-bottom: 14px;
                }

                .vk-step-badge {
                    display: inline-block;
                    background: rgba(0,230,118,0.15);
                    color: #00E676;
                    font-size: 10px;
                    font-weight: 800;
                    padding: 4px 10px;
                    border-radius: 12px;
                }

                .vk-onboard-title {
                    margin: 8px 0 4px 0;
                    font-size: 20px;
                }

                .vk-onboard-desc {
                    font-size: 13px;
                    color: #94A3B8;
                    margin-bottom: 14px;
                }

                .vk-guide-box {
                    background: #070A0E;
                    border: 1px solid #1E293B;
                    border-radius: 10px;
                    padding: 12px;
                    margin-bottom: 16px;
                }

                .vk-guide-step {
                    display: flex;
                    align-items: flex-start;
                    gap: 10px;
                    font-size: 12px;
                    color: #CBD5E1;
                    margin-bottom: 10px;
                }

                .vk-step-num {
                    background: #00E676;
                    color: #05080B;
                    font-weight: 900;
                    width: 22px;
                    height: 22px;
                    border-radius: 50%;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    flex-shrink: 0;
                }

                .vk-btn-vermas {
                    display: inline-block;
                    margin-top: 6px;
                    background: rgba(0,230,118,0.12);
                    border: 1px solid #00E676;
                    color: #00E676;
                    font-size: 11px;
                    font-weight: 800;
                    padding: 5px 10px;
                    border-radius: 6px;
                    cursor: pointer;
                }

                .vk-bank-section {
                    background: #070A0E;
                    border: 1px solid #1E293B;
                    border-radius: 10px;
                    padding: 12px;
                    margin-bottom: 12px;
                }

                .vk-bank-section-head {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    font-size: 11px;
                    font-weight: 800;
                    color: #00E676;
                    margin-bottom: 10px;
                }

                .vk-counter-pill {
                    background: rgba(0,230,118,0.15);
                    color: #00E676;
                    padding: 2px 8px;
                    border-radius: 10px;
                    font-size: 11px;
                }

                .vk-btn-add-phone {
                    width: 100%;
                    background: rgba(0,230,118,0.14);
                    border: 1px solid #00E676;
                    color: #00E676;
                    padding: 10px;
                    border-radius: 8px;
                    font-weight: 800;
                    font-size: 12px;
                    cursor: pointer;
                }

                .vk-receptor-list {
                    display: flex;
                    flex-direction: column;
                    gap: 6px;
                    margin-top: 10px;
                }

                .vk-receptor-row {
                    display: flex;
                    align-items: center;
                    gap: 8px;
                    background: #111722;
                    border: 1px solid #26334D;
                    padding: 8px 10px;
                    border-radius: 8px;
                    font-size: 13px;
                }

                .vk-etiqueta-tag {
                    display: inline-block;
                    margin-left: 6px;
                    background: rgba(0,230,118,0.15);
                    color: #00E676;
                    padding: 2px 7px;
                    border-radius: 6px;
                    font-size: 11px;
                    font-weight: 700;
                }

                .vk-chip-edit {
                    background: #1E293B;
                    border: none;
                    color: #CBD5E1;
                    border-radius: 6px;
                    padding: 4px 8px;
                    font-size: 12px;
                    cursor: pointer;
                }

                .vk-chip-del {
                    background: rgba(239,68,68,0.15);
                    border: none;
                    color: #F87171;
                    font-weight: 900;
                    border-radius: 6px;
                    padding: 4px 9px;
                    font-size: 12px;
                    cursor: pointer;
                }

                .vk-phone-chips {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 6px;
                }

                .vk-phone-badge {
                    background: #070A0E;
                    border: 1px solid #26334D;
                    color: #E2E8F0;
                    padding: 4px 8px;
                    border-radius: 6px;
                    font-size: 11px;
                    font-weight: 700;
                }

                .vk-input-multi {
                    border-color: #00E676 !important;
                    color: #00E676 !important;
                    font-weight: 700;
                }

                .vk-sub-header {
                    font-size: 10px;
                    font-weight: 800;
                    color: #00E676;
                    letter-spacing: 0.8px;
                    margin-top: 14px;
                    margin-bottom: 4px;
                }

                .vk-nav-pills {
                    display: flex;
                    gap: 6px;
                    margin-bottom: 14px;
                    overflow-x: auto;
                }

                .vk-pill {
                    flex: 1;
                    background: #111722;
                    color: #94A3B8;
                    border: 1px solid #1E293B;
                    padding: 10px 8px;
                    border-radius: 10px;
                    font-size: 12px;
                    font-weight: 800;
                    white-space: nowrap;
                }

                    .vk-pill.active {
                        background: #00E676;
                        color: #05080B;
                        border-color: #00E676;
                    }

                .vk-row {
                    display: flex;
                    gap: 8px;
                    margin-bottom: 10px;
                }

                .vk-col-3 {
                    flex: 0 0 24%;
                }

                .vk-col-5 {
                    flex: 0 0 40%;
                }

                .vk-col-6 {
                    flex: 1;
                }

                .vk-col-7 {
                    flex: 1;
                }

                .vk-col-9 {
                    flex: 1;
                }

                .vk-field {
                    margin-bottom: 10px;
                }

                label {
                    display: block;
                    font-size: 11px;
                    color: #94A3B8;
                    margin-bottom: 4px;
                    font-weight: 600;
                }

                .vk-input {
                    width: 100%;
                    background: #070A0E;
                    border: 1px solid #26334D;
                    color: #FFFFFF;
                    padding: 11px;
                    border-radius: 8px;
                    font-size: 14px;
                    box-sizing: border-box;
                }

                .vk-highlight {
                    color: #00E676;
                    font-weight: 800;
                }

                .vk-btn-primary {
                    width: 100%;
                    background: #00E676;
                    color: #05080B;
                    border: none;
                    padding: 14px;
                    border-radius: 10px;
                    font-weight: 800;
                    font-size: 14px;
                    cursor: pointer;
                }

                .vk-btn-cancel {
                    width: 100%;
                    background: transparent;
                    color: #94A3B8;
                    border: none;
                    padding: 10px;
                    margin-top: 6px;
                    font-weight: 700;
                }

                .vk-card-header {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    font-size: 11px;
                    font-weight: 800;
                    color: #94A3B8;
                    margin-bottom: 12px;
                }

                .vk-tag {
                    color: #00E676;
                }

                .vk-actions-right {
                    display: flex;
                    align-items: center;
                    gap: 8px;
                }

                .vk-dropdown-wrap {
                    position: relative;
                }

                .vk-btn-export {
                    background: rgba(0,230,118,0.15);
                    border: 1px solid #00E676;
                    color: #00E676;
                    padding: 6px 12px;
                    border-radius: 8px;
                    font-size: 11px;
                    font-weight: 800;
                    cursor: pointer;
                }

                .vk-dropdown-menu {
                    position: absolute;
                    right: 0;
                    top: 34px;
                    background: #070A0E;
                    border: 1px solid #00E676;
                    border-radius: 10px;
                    width: 210px;
                    z-index: 50;
                    box-shadow: 0 8px 20px rgba(0,0,0,0.7);
                    overflow: hidden;
                }

                .vk-dropdown-item {
                    width: 100%;
                    background: transparent;
                    border: none;
                    border-bottom: 1px solid #1E293B;
                    color: #F8FAFC;
                    padding: 12px 14px;
                    text-align: left;
                    font-size: 12px;
                    font-weight: 700;
                    cursor: pointer;
                    display: block;
                }

                    .vk-dropdown-item:hover, .vk-dropdown-item:active {
                        background: #111722;
                        color: #00E676;
                    }

                .vk-btn-refresh {
                    background: #1E293B;
                    border: 1px solid #26334D;
                    color: #94A3B8;
                    padding: 6px 10px;
                    border-radius: 8px;
                    font-size: 12px;
                    font-weight: 800;
                }

                .vk-date-filter-row {
                    display: flex;
                    align-items: flex-end;
                    gap: 8px;
                }

                .vk-btn-today {
                    background: rgba(0,230,118,0.15);
                    border: 1px solid #00E676;
                    color: #00E676;
                    padding: 11px 14px;
                    border-radius: 8px;
                    font-size: 12px;
                    font-weight: 800;
                    white-space: nowrap;
                }

                .vk-retention-note {
                    background: #070A0E;
                    border-left: 3px solid #00E676;
                    padding: 8px 10px;
                    font-size: 11px;
                    color: #94A3B8;
                    margin-bottom: 10px;
                    border-radius: 4px;
                    line-height: 1.4;
                }

                .vk-empty-msg {
                    font-size: 12px;
                    color: #64748B;
                    text-align: center;
                    padding: 10px 0;
                }

                .vk-result-banner {
                    padding: 12px;
                    border-radius: 8px;
                    margin-bottom: 12px;
                    font-size: 13px;
                }

                    .vk-result-banner.ok {
                        background: rgba(0,230,118,0.15);
                        border: 1px solid #00E676;
                        color: #00E676;
                    }

                    .vk-result-banner.warn {
                        background: rgba(245,158,11,0.15);
                        border: 1px solid #F59E0B;
                        color: #FBBF24;
                    }

                    .vk-result-banner.err {
                        background: rgba(239,68,68,0.15);
                        border: 1px solid #EF4444;
                        color: #F87171;
                    }

                .vk-kpi-grid {
                    display: flex;
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .vk-kpi-box {
                    flex: 1;
                    background: #111722;
                    border: 1px solid #1E293B;
                    padding: 14px;
                    border-radius: 12px;
                }

                .vk-kpi-label {
                    display: block;
                    font-size: 11px;
                    color: #94A3B8;
                }

                .vk-kpi-num {
                    font-size: 22px;
                    font-weight: 900;
                    color: #FFFFFF;
                }

                .vk-kpi-money {
                    font-size: 20px;
                    font-weight: 900;
                    color: #00E676;
                }

                .vk-cierre-row, .vk-log-item {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    padding: 10px 0;
                    border-bottom: 1px solid #1E293B;
                    font-size: 13px;
                }

                .vk-op-card {
                    padding: 12px 0;
                    border-bottom: 1px solid #1E293B;
                    font-size: 13px;
                }

                .vk-op-top {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    gap: 8px;
                }

                .vk-green-text {
                    color: #00E676;
                    font-weight: 800;
                }

                .vk-log-meta {
                    font-size: 11px;
                    color: #64748B;
                    margin-top: 2px;
                }

                .vk-log-status {
                    font-size: 10px;
                    font-weight: 800;
                    padding: 2px 6px;
                    border-radius: 4px;
                    margin-right: 6px;
                }

                    .vk-log-status.APROBADO {
                        background: rgba(0,230,118,0.2);
                        color: #00E676;
                    }

                    .vk-log-status.DUPLICADO {
                        background: rgba(245,158,11,0.2);
                        color: #FBBF24;
                    }

                    .vk-log-status.NO_EXISTE {
                        background: rgba(239,68,68,0.2);
                        color: #F87171;
                    }

                .vk-btn-toggle {
                    border: none;
                    padding: 7px 12px;
                    border-radius: 8px;
                    font-size: 11px;
                    font-weight: 800;
                    cursor: pointer;
                    white-space: nowrap;
                }

                    .vk-btn-toggle.activo {
                        background: rgba(0,230,118,0.15);
                        color: #00E676;
                        border: 1px solid #00E676;
                    }

                    .vk-btn-toggle.bloqueado {
                        background: rgba(239,68,68,0.15);
                        color: #F87171;
                        border: 1px solid #EF4444;
                    }

                .vk-emp-actions {
                    display: flex;
                    gap: 8px;
                    margin-top: 12px;
                    padding-top: 10px;
                    border-top: 1px solid #1E293B;
                }

                .vk-btn-edit {
                    flex: 1;
                    background: rgba(0,230,118,0.12);
                    border: 1px solid #00E676;
                    color: #00E676;
                    padding: 9px;
                    border-radius: 8px;
                    font-size: 12px;
                    font-weight: 800;
                    cursor: pointer;
                }

                .vk-btn-delete {
                    background: rgba(239,68,68,0.12);
                    border: 1px solid #EF4444;
                    color: #F87171;
                    padding: 9px 14px;
                    border-radius: 8px;
                    font-size: 12px;
                    font-weight: 800;
                    cursor: pointer;
                }

                .vk-btn-cancel-box {
                    flex: 1;
                    background: #1E293B;
                    color: #CBD5E1;
                    border: none;
                    padding: 12px;
                    border-radius: 10px;
                    font-weight: 800;
                    font-size: 13px;
                }

                .vk-btn-danger-confirm {
                    flex: 1;
                    background: #EF4444;
                    color: #FFFFFF;
                    border: none;
                    padding: 12px;
                    border-radius: 10px;
                    font-weight: 800;
                    font-size: 13px;
                }

                .vk-modal-overlay {
                    position: fixed;
                    top: 0;
                    left: 0;
                    width: 100%;
                    height: 100%;
                    background: rgba(5,8,11,0.88);
                    display: flex;
                    justify-content: center;
                    align-items: center;
                    z-index: 1000;
                    padding: 14px;
                    box-sizing: border-box;
                }

                .vk-modal-content {
                    background: #111722;
                    border: 1px solid #00E676;
                    border-radius: 16px;
                    width: 100%;
                    max-width: 420px;
                    max-height: 85vh;
                    overflow-y: auto;
                    padding: 18px;
                }

                .vk-modal-header {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    margin-bottom: 14px;
                }

                    .vk-modal-header h3 {
                        margin: 0;
                        font-size: 16px;
                        color: #00E676;
                    }

                .vk-btn-close {
                    background: #1E293B;
                    border: none;
                    color: #FFFFFF;
                    width: 30px;
                    height: 30px;
                    border-radius: 50%;
                    font-weight: bold;
                }

                .vk-help-gallery {
                    display: flex;
                    flex-direction: column;
                    gap: 14px;
                    margin-top: 10px;
                }

                .vk-help-step span {
                    display: block;
                    font-size: 12px;
                    font-weight: 700;
                    color: #CBD5E1;
                    margin-bottom: 6px;
                }

                .vk-help-img {
                    width: 100%;
                    border-radius: 8px;
                    border: 1px solid #26334D;
                    background: #070A0E;
                    min-height: 80px;
                }

                .vk-ubii-box {
                    display: flex !important;
                    align-items: center;
                    gap: 8px;
                    background: #070A0E;
                    border: 1px solid #26334D;
                    border-radius: 8px;
                    padding: 8px 10px;
                    margin-bottom: 0 !important;
                    cursor: pointer;
                    min-height: 36px;
                    box-sizing: border-box;
                    color: #CBD5E1;
                    font-size: 11px !important;
                    line-height: 1.25;
                }

                    .vk-ubii-box.checked {
                        border-color: #00E676;
                        background: rgba(0,230,118,0.10);
                        color: #00E676;
                    }

                .vk-ubii-check {
                    width: 16px;
                    height: 16px;
                    accent-color: #00E676;
                    flex-shrink: 0;
                    margin: 0;
                    cursor: pointer;
                }
            </style>
            """;
    }
}

/*
 * Builds a closing report from a list of audit records in two forms: a semicolon-separated CSV
 * file, and a standalone HTML page that is printed or saved as PDF from the browser. Each file is
 * written into a ValnoRio_Reportes folder under the user's Documents and then handed to the
 * operating-system shell to open. Both exports list rows newest first by FechaHoraConsulta and
 * turn bank codes into short names through BancosVenezuela. CSV text fields go through CampoCsv
 * and HTML text through WebUtility.HtmlEncode. File names stop at the minute, so two exports of
 * the same kind within one minute write to the same path and the later file replaces the earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ValnoRio.Models;

namespace ValnoRio.Services;

public class ReporteExportService
{
    /// <summary>
    /// Writes one line per record, in every state, under a fixed header and then opens the file.
    /// </summary>
    public async Task ExportarCsvAsync(string nombreEmpresa, string tituloCierre, List<VkAuditoriaConsulta> pagos)
    {
        var csv = new StringBuilder();
        // Column order here must match the field order of the interpolated row below.
        csv.AppendLine("Fecha y Hora;Caja / Operador;Telefono Receptor;Referencia;Monto (Bs);Cedula Pagador;Telefono Pagador;Banco;Estado");
        foreach (var p in pagos.OrderByDescending(x => x.FechaHoraConsulta))
        {
            // ToLocalTime treats a Utc or Unspecified value as UTC. The hh and tt specifiers give
            // a 12-hour clock with the current culture's AM/PM designator.
            var fecha = p.FechaHoraConsulta.ToLocalTime().ToString("dd/MM/yyyy hh:mm tt");
            // The invariant culture always gives a '.' decimal point and no thousands separator,
            // so 1234.5 becomes "1234.50".
            var monto = p.Importe.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            var telef = p.TelefonoDestino ?? "-";
            var bancoNombre = BancosVenezuela.ObtenerNombreCorto(p.BancoOrigen);
            // Date, amount, bank name and state are written without CampoCsv; only the free-text
            // fields get quoted when needed.
            csv.AppendLine($"{fecha};{CampoCsv(p.VerificadoPorNombre)};{CampoCsv(telef)};{CampoCsv(p.Referencia)};{monto};{CampoCsv(p.CedulaPagador)};{CampoCsv(p.TelefonoPagador)};{bancoNombre};{p.EstadoInterno}");
        }

        // Uses local time, to the minute, for the file name.
        var nombreArchivo = $"ValnoRio_Cierre_{DateTime.Now:yyyyMMdd_HHmm}.csv";
        var rutaArchivo = ObtenerRutaGuardado(nombreArchivo);

        // UTF8Encoding(true) writes a byte-order mark first, which lets programs that check for it
        // read the accented header as UTF-8.
        await File.WriteAllTextAsync(rutaArchivo, csv.ToString(), new UTF8Encoding(true));
        await AbrirOCompartirArchivoAsync(rutaArchivo, $"Cierre CSV - {nombreEmpresa}");
    }

    /// <summary>
    /// Produces an HTML file, not a PDF. The page carries a print button, and the browser's print
    /// dialog makes the PDF.
    /// </summary>
    public async Task ExportarPdfAsync(string nombreEmpresa, string rif, string tituloCierre, List<VkAuditoriaConsulta> pagos)
    {
        // Only an exact, case-sensitive "APROBADO" counts toward the cards and subtotals; other
        // states appear only in the detail table.
        var aprobados = pagos.Where(x => x.EstadoInterno == "APROBADO").ToList();
        var totalVerificado = aprobados.Sum(x => x.Importe);

        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html><html lang='es'><head><meta charset='UTF-8'>");
        html.AppendLine($"<title>Cierre ValnoRio - {WebUtility.HtmlEncode(nombreEmpresa)}</title>");
        html.AppendLine("<style>");
        html.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; color: #0F172A; margin: 24px; background: #FFFFFF; }");
        html.AppendLine(".print-bar { display: flex; justify-content: flex-end; gap: 10px; margin-bottom: 18px; }");
        html.AppendLine(".btn-print { background: #00C853; color: #FFFFFF; border: none; padding: 10px 18px; border-radius: 8px; font-weight: 700; font-size: 13px; cursor: pointer; }");
        html.AppendLine(".header { border-bottom: 3px solid #00C853; padding-bottom: 12px; margin-bottom: 18px; display: flex; justify-content: space-between; align-items: flex-end; }");
        html.AppendLine(".brand { font-size: 11px; font-weight: 800; color: #00A844; letter-spacing: 1px; }");
        html.AppendLine("h1 { margin: 4px 0; font-size: 20px; }");
        html.AppendLine(".meta { font-size: 12px; color: #475569; }");
        html.AppendLine(".summary { display: flex; gap: 14px; margin-bottom: 18px; }");
        html.AppendLine(".card { flex: 1; background: #F8FAFC; border: 1px solid #CBD5E1; border-left: 4px solid #00C853; padding: 12px; border-radius: 6px; }");
        html.AppendLine(".card-label { font-size: 11px; color: #64748B; text-transform: uppercase; font-weight: 700; }");
        html.AppendLine(".card-val { font-size: 20px; font-weight: 800; margin-top: 4px; color: #0F172A; }");
        html.AppendLine(".green { color: #00A844; }");
        html.AppendLine("h3 { font-size: 13px; color: #334155; margin: 18px 0 8px 0; text-transform: uppercase; letter-spacing: 0.5px; }");
        html.AppendLine("table { width: 100%; border-collapse: collapse; font-size: 12px; margin-bottom: 14px; }");
        html.AppendLine("th { background: #0F172A; color: #FFFFFF; text-align: left; padding: 8px; }");
        html.AppendLine("td { border-bottom: 1px solid #E2E8F0; padding: 7px 8px; }");
        html.AppendLine(".right { text-align: right; }");
        html.AppendLine(".badge { padding: 2px 6px; border-radius: 4px; font-size: 10px; font-weight: 700; }");
        html.AppendLine(".APROBADO { background: #DCFCE7; color: #166534; }");
        html.AppendLine(".DUPLICADO { background: #FEF3C7; color: #92400E; }");
        html.AppendLine(".NO_EXISTE { background: #FEE2E2; color: #991B1B; }");
        html.AppendLine(".footer { margin-top: 24px; font-size: 11px; color: #64748B; border-top: 1px solid #CBD5E1; padding-top: 10px; text-align: center; }");
        // Elements marked no-print, such as the button bar, are hidden on paper and in the saved
        // PDF.
        html.AppendLine("@media print { .no-print { display: none !important; } body { margin: 10px; } }");
        html.AppendLine("</style></head><body>");
        
        // Barra de impresión
        html.AppendLine("<div class='print-bar no-print'>");
        html.AppendLine("<button class='btn-print' onclick='window.print()'>🖨️ Imprimir / Guardar como PDF</button>");
        html.AppendLine("</div>");

        // Encabezado
        html.AppendLine("<div class='header'><div>");
        html.AppendLine("<div class='brand'>VALNORIO • REPORTE DE CONCILIACIÓN</div>");
        html.AppendLine($"<h1>{WebUtility.HtmlEncode(nombreEmpresa)}</h1>");
        html.AppendLine($"<div class='meta'>RIF: {WebUtility.HtmlEncode(rif)} • {WebUtility.HtmlEncode(tituloCierre)}</div>");
        html.AppendLine("</div>");
        html.AppendLine($"<div class='meta' style='text-align:right;'>Emitido:<br><strong>{DateTime.Now:dd/MM/yyyy hh:mm tt}</strong></div>");
        html.AppendLine("</div>");

        // Resumen Tipo Factura
        html.AppendLine("<div class='summary'>");
        html.AppendLine($"<div class='card'><div class='card-label'>Pagos Aprobados</div><div class='card-val'>{aprobados.Count}</div></div>");
        // N2 follows the machine's current culture, so 1234.5 shows as "1,234.50" under en-US and
        // as "1.234,50" under es-VE.
        html.AppendLine($"<div class='card'><div class='card-label'>Total Verificado</div><div class='card-val green'>Bs. {totalVerificado:N2}</div></div>");
        html.AppendLine("</div>");

        // With no approved records both summary tables are left out, and the cards show 0 and Bs.
        // 0.00.
        if (aprobados.Any())
        {
            // Resumen por Operador (Cajero)
            html.AppendLine("<h3>Resumen por Caja / Operador</h3>");
            html.AppendLine("<table><thead><tr><th>Caja / Operador</th><th class='right'>Operaciones</th><th class='right'>Subtotal (Bs.)</th></tr></thead><tbody>");
            // The group key is the exact operator name string, so two spellings of one name give
            // two rows.
            var porCajero = aprobados.GroupBy(x => x.VerificadoPorNombre);
            foreach (var cj in porCajero)
            {
                html.AppendLine($"<tr><td><strong>{WebUtility.HtmlEncode(cj.Key)}</strong></td><td class='right'>{cj.Count()}</td><td class='right'><strong>{cj.Sum(x => x.Importe):N2}</strong></td></tr>");
            }
            html.AppendLine("</tbody></table>");

            // Desglose por Teléfono Receptor
            if (aprobados.Any(x => !string.IsNullOrWhiteSpace(x.TelefonoDestino)))
            {
                html.AppendLine("<h3>Desglose por Teléfono Receptor</h3>");
                html.AppendLine("<table><thead><tr><th>Teléfono Receptor</th><th class='right'>Operaciones</th><th class='right'>Subtotal (Bs.)</th></tr></thead><tbody>");
                var porTelefono = aprobados.GroupBy(x => string.IsNullOrWhiteSpace(x.TelefonoDestino) ? "Sin especificar" : x.TelefonoDestino);
                foreach (var tj in porTelefono)
                {
                    html.AppendLine($"<tr><td><strong>{WebUtility.HtmlEncode(tj.Key)}</strong></td><td class='right'>{tj.Count()}</td><td class='right'><strong>{tj.Sum(x => x.Importe):N2}</strong></td></tr>");
                }
                html.AppendLine("</tbody></table>");
            }
        }

        // Tabla de pagos detallada
        html.AppendLine("<h3>Detalle de Operaciones</h3>");
        html.AppendLine("<table><thead><tr>");
        html.AppendLine("<th>Hora</th><th>Caja / Operador</th><th>Receptor</th><th>Referencia</th><th>Pagador (Banco)</th><th>Estado</th><th class='right'>Monto (Bs.)</th>");
        html.AppendLine("</tr></thead><tbody>");
        
        // The detail table lists every record regardless of state, so its amounts can add up to
        // more than Total Verificado.
        foreach (var p in pagos.OrderByDescending(x => x.FechaHoraConsulta))
        {
            var bancoCorto = BancosVenezuela.ObtenerNombreCorto(p.BancoOrigen);
            html.AppendLine("<tr>");
            // Only the time is shown here, without the date, unlike the CSV.
            html.AppendLine($"<td>{p.FechaHoraConsulta.ToLocalTime():hh:mm tt}</td>");
            html.AppendLine($"<td>{WebUtility.HtmlEncode(p.VerificadoPorNombre)}</td>");
            html.AppendLine($"<td>{WebUtility.HtmlEncode(p.TelefonoDestino ?? "-")}</td>");
            html.AppendLine($"<td><strong>{WebUtility.HtmlEncode(p.Referencia)}</strong></td>");
            html.AppendLine($"<td>{WebUtility.HtmlEncode(p.CedulaPagador)} ({WebUtility.HtmlEncode(bancoCorto)})</td>");
            // The state doubles as the badge's CSS class; a value without a matching style gets
            // the plain badge.
            html.AppendLine($"<td><span class='badge {p.EstadoInterno}'>{p.EstadoInterno}</span></td>");
            html.AppendLine($"<td class='right'><strong>{p.Importe:N2}</strong></td>");
            html.AppendLine("</tr>");
        }
        html.AppendLine("</tbody></table>");

        html.AppendLine("<div class='footer'>Generado con ValnoRio. Recordatorio: los registros se conservan en la nube por 10 días antes de su limpieza automática.</div>");
        html.AppendLine("</body></html>");

        var nombreArchivo = $"ValnoRio_Reporte_{DateTime.Now:yyyyMMdd_HHmm}.html";
        var rutaArchivo = ObtenerRutaGuardado(nombreArchivo);

        await File.WriteAllTextAsync(rutaArchivo, html.ToString(), Encoding.UTF8);
        await AbrirOCompartirArchivoAsync(rutaArchivo, $"Reporte PDF - {nombreEmpresa}");
    }

    // Un valor con ';', comillas o saltos de línea va entre comillas (las suyas dobladas) para no romper la fila
    private static string CampoCsv(string? valor) =>
        valor != null && valor.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0 ? "\"" + valor.Replace("\"", "\"\"") + "\"" : valor ?? "";

    /// <summary>
    /// CreateDirectory does nothing when the folder already exists, so calling this before every
    /// export is harmless.
    /// </summary>
    private static string ObtenerRutaGuardado(string nombreArchivo)
    {
        var carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ValnoRio_Reportes");
        Directory.CreateDirectory(carpeta);
        return Path.Combine(carpeta, nombreArchivo);
    }

    private static async Task AbrirOCompartirArchivoAsync(string rutaArchivo, string titulo)
    {
        // With UseShellExecute the file opens in the app associated with its extension. Start can
        // return null when no new process is created, hence the null-conditional Dispose.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = rutaArchivo,
            UseShellExecute = true
        })?.Dispose();
        // Keeps the async Task signature although the work above is synchronous, so the returned
        // task is already completed.
        await Task.CompletedTask;
    }
}

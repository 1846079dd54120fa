/*
 * Posts one mobile-payment lookup to the bank's getMovement endpoint and turns the reply into a
 * six-part tuple. The amount is formatted once, with an invariant two-decimal pattern, and that
 * same text goes into the request body and back to the caller, so the caller can store exactly
 * what was sent. An HTTP error status, a parsed code other than 1000, and an exception raised
 * while sending or parsing each map to an Estado value instead of escaping the method. Callers
 * therefore only branch on the tuple.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;

namespace ValnoRio.Services;

// Conciliación de pagos móviles con la API de Banco de Venezuela (getMovement), con el X-API-Key de la empresa.
public class BdvConciliacionService
{
    private const string UrlProduccion = "https://bdvconciliacion.banvenez.com/getMovement";
    private const string UrlPruebas = "https://bdvconciliacionqa.banvenez.com:444/getMovement/v2";
    /// <summary>
    /// Only this code counts as a found payment. Any other parsed code, or a reply with no code,
    /// becomes NO_EXISTE.
    /// </summary>
    public const int CodigoPagoEncontrado = 1000;

    private readonly HttpClient _http;

    public BdvConciliacionService(HttpClient http)
    {
        _http = http;
    }

    public async Task<(bool Exito, string Estado, int? CodigoBdv, string Mensaje, int Status, string ImporteTexto)> ConsultarPagoBdvAsync(
        string apiKey, string telefonoDestino, string cedulaPagador, string telefonoPagador, string referencia,
        DateTime fechaPago, decimal monto, string bancoOrigen, bool modoProduccion)
    {
        // Invariant culture keeps a dot as the separator. For example, 150m gives "150.00" even
        // when the current culture uses a comma.
        string importeTexto = monto.ToString("0.00", CultureInfo.InvariantCulture);

        // BDV_CONCILIACION_URL reemplaza la dirección del banco (en esta máquina, el stand-in de la API)
        string url = Environment.GetEnvironmentVariable("BDV_CONCILIACION_URL") ?? (modoProduccion ? UrlProduccion : UrlPruebas);

        // The request is disposed when the method returns. Only the reference is trimmed, so "
        // 000123456 " is sent as "000123456".
        using var solicitud = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(new
            {
                cedulaPagador,
                telefonoPagador,
                telefonoDestino,
                referencia = referencia.Trim(),
                fechaPago = fechaPago.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                importe = importeTexto,
                bancoOrigen
            })
        };
        // The key goes in a header, not in the body. The ApiBdv app selects the company's payments
        // by this header and answers an unknown key with HTTP 401.
        solicitud.Headers.Add("X-API-Key", apiKey);

        try
        {
            using var respuesta = await _http.SendAsync(solicitud);
            // The status is captured before the body is read, so it is returned on every path
            // after the send, rejections included.
            int status = (int)respuesta.StatusCode;
            string cuerpo = await respuesta.Content.ReadAsStringAsync();

            if (!respuesta.IsSuccessStatusCode)
            {
                // Non-success replies are not parsed; the raw body is embedded in the message. For
                // example, a 401 yields Status 401 and a null CodigoBdv.
                return (false, "ERROR", null, $"El banco rechazó la consulta (HTTP {status}): {cuerpo}", status, importeTexto);
            }

            using var json = JsonDocument.Parse(cuerpo);
            var raiz = json.RootElement;
            // The code may arrive as a JSON number or as a numeric string. A non-numeric string
            // makes int.Parse throw, and the catch turns that into ERROR.
            int? codigo = raiz.TryGetProperty("code", out var code)
                ? (code.ValueKind == JsonValueKind.Number ? code.GetInt32() : int.Parse(code.GetString()!, CultureInfo.InvariantCulture))
                : null;
            string mensaje = raiz.TryGetProperty("message", out var message) ? message.GetString() ?? "" : "";

            return codigo == CodigoPagoEncontrado
                ? (true, "APROBADO", codigo, mensaje, status, importeTexto)
                : (false, "NO_EXISTE", codigo, mensaje, status, importeTexto);
        }
        catch (Exception ex)
        {
            // Status 0 here covers both a send that never got a reply and a reply whose body
            // failed to parse, so the real HTTP status is not kept in the second case.
            return (false, "ERROR", null, "No se pudo consultar al banco: " + ex.Message, 0, importeTexto);
        }
    }
}

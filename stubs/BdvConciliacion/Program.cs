// Stand-in de la API de Conciliación de Banco de Venezuela: POST getMovement con el X-API-Key de la empresa.
// Busca el pago consultado entre los pagos recibidos de esa key en pagos.json: responde code 1000 con el pago si
// coincide en todos sus datos, 1010 si no; una key desconocida se rechaza con HTTP 401.
using System.Globalization;
using System.Text.Json;

ApiBdv.Crear(args).Run();

public record PagoMovil(string CedulaPagador, string TelefonoPagador, string TelefonoDestino, string Referencia,
    string FechaPago, string Importe, string BancoOrigen)
{
    public bool Coincide(PagoMovil consulta) =>
        CedulaPagador == consulta.CedulaPagador && TelefonoPagador == consulta.TelefonoPagador &&
        TelefonoDestino == consulta.TelefonoDestino && Referencia == consulta.Referencia &&
        FechaPago == consulta.FechaPago && BancoOrigen == consulta.BancoOrigen &&
        decimal.TryParse(consulta.Importe, NumberStyles.Number, CultureInfo.InvariantCulture, out var importe) &&
        decimal.Parse(Importe, CultureInfo.InvariantCulture) == importe;
}

public static class ApiBdv
{
    public static WebApplication Crear(string[] args)
    {
        var app = WebApplication.Create(args);
        var pagosPorKey = JsonSerializer.Deserialize<Dictionary<string, List<PagoMovil>>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pagos.json")), JsonSerializerOptions.Web)!;

        app.MapPost("/getMovement", (HttpRequest solicitud, PagoMovil consulta) =>
        {
            if (!pagosPorKey.TryGetValue(solicitud.Headers["X-API-Key"].ToString(), out var pagos))
                return Results.Json(new { code = 401, message = "API Key no autorizada" }, statusCode: StatusCodes.Status401Unauthorized);

            var pago = pagos.FirstOrDefault(p => p.Coincide(consulta));
            return pago == null
                ? Results.Json(new { code = 1010, message = "No existe movimiento con los datos indicados" })
                : Results.Json(new { code = 1000, message = "Pago móvil encontrado y verificado", data = pago });
        });
        return app;
    }
}

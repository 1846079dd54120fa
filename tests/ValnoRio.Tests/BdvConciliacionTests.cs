/*
 * Calls BdvConciliacionService from the running program's container against the ApiBdv app that
 * Programa started. The tests check the tuple for a found payment, a rejected key and an
 * unreachable endpoint. Seleccion drops the free-text Mensaje so the other fields compare as one
 * tuple.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using ValnoRio.Services;

namespace ValnoRio.Tests;

public class BdvConciliacionTests(Programa programa) : PruebaConPrograma(programa)
{
    /// <summary>
    /// Fixed payment data matching sample payment Pago.Banesco. The padded reference also checks
    /// that the service trims it before sending.
    /// </summary>
    private Task<(bool Exito, string Estado, int? CodigoBdv, string Mensaje, int Status, string ImporteTexto)> Consultar(string apiKey) =>
        Programa.Services.GetRequiredService<BdvConciliacionService>().ConsultarPagoBdvAsync(
            apiKey, "04121234567", "V12345678", "04141234567", " 000123456 ", new DateTime(2026, 12, 10), 150m, "0134", modoProduccion: true);

    [Fact]
    public async Task El_importe_viaja_con_punto_decimal_sea_cual_sea_la_cultura()
    {
        var cultura = CultureInfo.CurrentCulture;
        // es-VE uses a comma as the decimal separator, so culture-dependent formatting would send
        // "150,00" and the lookup would miss.
        CultureInfo.CurrentCulture = new CultureInfo("es-VE");
        try
        {
            Assert.Equal((true, "APROBADO", 1000, 200, "150.00"), Seleccion(await Consultar("bdv-demo-0001")));
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Fact]
    public async Task Una_key_rechazada_o_un_banco_inalcanzable_dejan_la_consulta_en_ERROR()
    {
        // An unknown key gets HTTP 401 from ApiBdv, which the service reports as ERROR with that
        // status and no code.
        Assert.Equal((false, "ERROR", null, 401, "150.00"), Seleccion(await Consultar("key-desconocida")));

        var url = Environment.GetEnvironmentVariable("BDV_CONCILIACION_URL");
        // Nothing is expected to answer on loopback port 9, which gives the exception path with
        // Status 0. The variable is process-wide, so finally restores it for the other tests.
        Environment.SetEnvironmentVariable("BDV_CONCILIACION_URL", "http://127.0.0.1:9/getMovement");
        try
        {
            var resultado = await Consultar("bdv-demo-0001");
            Assert.Equal((false, "ERROR", null, 0, "150.00"), Seleccion(resultado));
            Assert.StartsWith("No se pudo consultar al banco", resultado.Mensaje);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BDV_CONCILIACION_URL", url);
        }
    }

    private static (bool, string, int?, int, string) Seleccion((bool Exito, string Estado, int? CodigoBdv, string Mensaje, int Status, string ImporteTexto) r) =>
        (r.Exito, r.Estado, r.CodigoBdv, r.Status, r.ImporteTexto);
}

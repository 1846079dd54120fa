/*
 * Keeps a fixed table of Venezuelan bank codes with their full and short names, and turns a code
 * into the short name to display.
 */
namespace ValnoRio.Models;

/// <summary>
/// Codigo is compared as an exact string, so it keeps its leading zeros: "0134" matches Banesco,
/// "134" matches nothing.
/// </summary>
public record BancoVenezuela(string Codigo, string Nombre, string NombreCorto);

// Bancos de Venezuela por su código (los 4 dígitos del pago móvil).
public static class BancosVenezuela
{
    public static readonly List<BancoVenezuela> ListaCompleta = new()
    {
        new("0102", "Banco de Venezuela", "BDV"),
        new("0104", "Venezolano de Crédito", "Venezolano"),
        new("0105", "Banco Mercantil", "Mercantil"),
        new("0108", "BBVA Provincial", "Provincial"),
        new("0114", "Bancaribe", "Bancaribe"),
        new("0115", "Banco Exterior", "Exterior"),
        new("0128", "Banco Caroní", "Caroní"),
        new("0134", "Banesco", "Banesco"),
        new("0137", "Banco Sofitasa", "Sofitasa"),
        new("0138", "Banco Plaza", "Plaza"),
        new("0146", "Bangente", "Bangente"),
        new("0151", "BFC Banco Fondo Común", "BFC"),
        new("0156", "100% Banco", "100% Banco"),
        new("0157", "DelSur Banco Universal", "DelSur"),
        new("0163", "Banco del Tesoro", "Tesoro"),
        new("0166", "Banco Agrícola de Venezuela", "Agrícola"),
        new("0168", "Bancrecer", "Bancrecer"),
        new("0169", "R4 Banco Microfinanciero", "R4"),
        new("0171", "Banco Activo", "Activo"),
        new("0172", "Bancamiga", "Bancamiga"),
        new("0173", "Banco Internacional de Desarrollo", "BID"),
        new("0174", "Banplus", "Banplus"),
        new("0175", "Banco Digital de los Trabajadores", "BDT"),
        new("0177", "Banco de la Fuerza Armada Nacional Bolivariana", "Banfanb"),
        new("0178", "N58 Banco Digital", "N58"),
        new("0191", "Banco Nacional de Crédito", "BNC"),
        new("0601", "Instituto Municipal de Crédito Popular", "IMCP"),
    };

    /// <summary>
    /// Searches the list in order and returns the first match's short name; an unknown code comes
    /// back unchanged, so "0134" gives "Banesco" and "9999" gives "9999", and a null code gives
    /// null.
    /// </summary>
    public static string ObtenerNombreCorto(string codigo) =>
        ListaCompleta.FirstOrDefault(b => b.Codigo == codigo)?.NombreCorto ?? codigo;
}

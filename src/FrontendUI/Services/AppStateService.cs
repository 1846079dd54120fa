namespace ValnoRio.Services;

// Sesión activa de la app: quién ingresó (Maestro u Operador/Cajero) y la empresa con la que trabaja.
public class AppStateService
{
    public string RolActual { get; set; } = string.Empty;

    public Guid? OperadorId { get; set; }
    public Guid? EmpresaOperadorId { get; set; }
    public string NombreCajero { get; set; } = string.Empty;
    public string IdentificadorCaja { get; set; } = string.Empty;

    public Guid? MaestroId { get; set; }
    public string NombreMaestro { get; set; } = string.Empty;
    public Guid? EmpresaSeleccionadaId { get; set; }

    public void CerrarSesion()
    {
        RolActual = string.Empty;
        OperadorId = null;
        EmpresaOperadorId = null;
        NombreCajero = string.Empty;
        IdentificadorCaja = string.Empty;
        MaestroId = null;
        NombreMaestro = string.Empty;
        EmpresaSeleccionadaId = null;
    }
}

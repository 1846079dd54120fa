/*
 * Maps rows of four Supabase Postgrest tables to C# models through the Table, PrimaryKey and
 * Column attributes, and adds a small value type for receptor phones. A company row stores all its
 * receptor phones packed into one TelefonoDestino string. ObtenerReceptores unpacks that string
 * into TelefonoReceptorItem entries, and SerializarReceptores packs a list back, so any edit of
 * the receptor list goes through both. Each audit row records one payment check for a company. The
 * report service reads these rows for totals and for the printed detail.
 */
using Supabase.Postgrest.Attributes;
using Supabase.Postgrest.Models;
using System.Text.Json.Serialization;

namespace ValnoRio.Models;

public class TelefonoReceptorItem
{
    public string Numero { get; set; } = string.Empty;
    public string Etiqueta { get; set; } = string.Empty;

    /// <summary>
    /// With a blank label only the number is shown; number "123" with label "Caja 1" gives "123 —
    /// Caja 1".
    /// </summary>
    public string TextoVisible => string.IsNullOrWhiteSpace(Etiqueta) ? Numero : $"{Numero} — {Etiqueta}";
    /// <summary>
    /// Parenthesised form of the same pair, e.g. "123 (Caja 1)", or the bare number when the label
    /// is blank.
    /// </summary>
    public string TextoCortoAuditoria => string.IsNullOrWhiteSpace(Etiqueta) ? Numero : $"{Numero} ({Etiqueta})";
}

[Table("vk_usuarios_maestros")]
public class VkUsuarioMaestro : BaseModel
{
    /// <summary>
    /// The false argument leaves Id out of inserts, so the database supplies the key.
    /// </summary>
    [PrimaryKey("id", false)]
    public Guid Id { get; set; }

    [Column("nombre_completo")]
    public string NombreCompleto { get; set; } = string.Empty;

    [Column("username")]
    public string Username { get; set; } = string.Empty;

    [Column("pin_acceso")]
    public string PinAcceso { get; set; } = string.Empty;

    [Column("activo")]
    public bool Activo { get; set; } = true;

    [Column("telefono_contacto")]
    public string? TelefonoContacto { get; set; }

    [Column("interesado_erp")]
    public bool InteresadoErp { get; set; } = false;

    [Column("created_at")]
    public DateTime CreatedAt { get; set; }
}

[Table("vk_empresas")]
public class VkEmpresa : BaseModel
{
    [PrimaryKey("id", false)]
    public Guid Id { get; set; }

    [Column("maestro_id")]
    public Guid MaestroId { get; set; }

    [Column("erp_empresa_id")]
    public Guid? ErpEmpresaId { get; set; }

    [Column("razon_social")]
    public string RazonSocial { get; set; } = string.Empty;

    [Column("rif")]
    public string Rif { get; set; } = string.Empty;

    [Column("banco_receptor")]
    public string BancoReceptor { get; set; } = "0102";

    /// <summary>
    /// Holds comma-separated entries, each either "number" or "number|label"; read it only through
    /// ObtenerReceptores and write it only through SerializarReceptores.
    /// </summary>
    [Column("telefono_destino")]
    public string TelefonoDestino { get; set; } = string.Empty;

    [Column("bdv_api_key")]
    public string BdvApiKey { get; set; } = string.Empty;

    [Column("modo_produccion")]
    public bool ModoProduccion { get; set; } = true;

    [Column("activa")]
    public bool Activa { get; set; } = true;

    /// <summary>
    /// Returns an empty list for a blank column; otherwise it splits on commas, dropping empty and
    /// trimming entries, then splits each entry at the first '|' only, so any later '|' stays in
    /// the label.
    /// </summary>
    public List<TelefonoReceptorItem> ObtenerReceptores()
    {
        var lista = new List<TelefonoReceptorItem>();
        if (string.IsNullOrWhiteSpace(TelefonoDestino)) return lista;

        var partes = TelefonoDestino.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var parte in partes)
        {
            var sub = parte.Split('|', 2, StringSplitOptions.TrimEntries);
            var num = sub[0];
            var etq = sub.Length > 1 ? sub[1] : string.Empty;
            // Entries with an empty number (such as "|x") are skipped, and a repeated number keeps
            // its first label; "123|Caja 1, 456 ,123|Otra" yields 123 with label "Caja 1" and 456
            // with no label.
            if (!string.IsNullOrWhiteSpace(num) && !lista.Any(x => x.Numero == num))
            {
                lista.Add(new TelefonoReceptorItem { Numero = num, Etiqueta = etq });
            }
        }
        return lista;
    }

    /// <summary>
    /// Commas and pipes are removed from labels because they are the delimiters; {123, "Caja, 1"}
    /// becomes "123|Caja 1". Numbers are only trimmed, and duplicates are not removed here.
    /// </summary>
    public static string SerializarReceptores(IEnumerable<TelefonoReceptorItem> receptores)
    {
        return string.Join(",", receptores.Select(r => 
        {
            var num = r.Numero.Trim();
            var etq = string.IsNullOrWhiteSpace(r.Etiqueta) ? "" : r.Etiqueta.Replace(",", "").Replace("|", "").Trim();
            return string.IsNullOrWhiteSpace(etq) ? num : $"{num}|{etq}";
        }));
    }
}

[Table("vk_usuarios_operativos")]
public class VkUsuarioOperativo : BaseModel
{
    [PrimaryKey("id", false)]
    public Guid Id { get; set; }

    [Column("empresa_id")]
    public Guid EmpresaId { get; set; }

    [Column("nombre_cajero")]
    public string NombreCajero { get; set; } = string.Empty;

    [Column("identificador_caja")]
    public string IdentificadorCaja { get; set; } = string.Empty;

    [Column("username")]
    public string Username { get; set; } = string.Empty;

    [Column("pin_acceso")]
    public string PinAcceso { get; set; } = string.Empty;

    [Column("activo")]
    public bool Activo { get; set; } = true;
}

[Table("vk_auditoria_consultas")]
public class VkAuditoriaConsulta : BaseModel
{
    [PrimaryKey("id", false)]
    public Guid Id { get; set; }

    [Column("empresa_id")]
    public Guid EmpresaId { get; set; }

    /// <summary>
    /// Nullable, so a check may have no operator id; the report groups by the VerificadoPorNombre
    /// text instead.
    /// </summary>
    [Column("operador_id")]
    public Guid? OperadorId { get; set; }

    [Column("verificado_por_nombre")]
    public string VerificadoPorNombre { get; set; } = string.Empty;

    [Column("fecha_hora_consulta")]
    public DateTime FechaHoraConsulta { get; set; }

    /// <summary>
    /// Copied per check; the report uses it for the receptor breakdown and shows "-" when it is
    /// null.
    /// </summary>
    [Column("telefono_destino")]
    public string? TelefonoDestino { get; set; }

    [Column("cedula_pagador")]
    public string CedulaPagador { get; set; } = string.Empty;

    [Column("telefono_pagador")]
    public string TelefonoPagador { get; set; } = string.Empty;

    [Column("referencia")]
    public string Referencia { get; set; } = string.Empty;

    /// <summary>
    /// Kept as text and never parsed; reports order and format rows by FechaHoraConsulta instead.
    /// </summary>
    [Column("fecha_pago")]
    public string FechaPago { get; set; } = string.Empty;

    [Column("importe")]
    public decimal Importe { get; set; }

    /// <summary>
    /// Stored alongside the decimal Importe; every report sum and format uses Importe.
    /// </summary>
    [Column("importe_texto")]
    public string ImporteTexto { get; set; } = string.Empty;

    [Column("banco_origen")]
    public string BancoOrigen { get; set; } = string.Empty;

    [Column("codigo_bdv")]
    public int? CodigoBdv { get; set; }

    [Column("mensaje_bdv")]
    public string MensajeBdv { get; set; } = string.Empty;

    [Column("estatus_http")]
    public int EstatusHttp { get; set; }

    /// <summary>
    /// The report compares this value with "APROBADO" for its totals and uses it as a CSS class, so
    /// APROBADO, DUPLICADO and NO_EXISTE get coloured badges.
    /// </summary>
    [Column("estado_interno")]
    public string EstadoInterno { get; set; } = string.Empty;
}

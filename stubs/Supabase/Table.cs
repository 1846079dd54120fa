// Stand-in de la tabla de postgrest-csharp: traduce Where/Get/Insert/Update/Delete a SQL sobre PostgreSQL, con
// los nombres de tabla y columnas que dan los atributos del modelo. Los errores de PostgreSQL llegan tal cual
// (PostgresException: "SQLSTATE: texto").
using System.Linq.Expressions;
using System.Reflection;
using Npgsql;
using Supabase.Postgrest.Attributes;
using Supabase.Postgrest.Models;
using Supabase.Postgrest.Responses;

namespace Supabase;

public class Table<T>(NpgsqlDataSource baseDeDatos) where T : BaseModel, new()
{
    private record Columna(PropertyInfo Propiedad, string Nombre, bool EsClave, bool Insertable);

    private static readonly string NombreTabla = typeof(T).GetCustomAttribute<TableAttribute>()!.Name;

    private static readonly List<Columna> Columnas = typeof(T).GetProperties()
        .Select(p => p.GetCustomAttribute<PrimaryKeyAttribute>() is { } pk
            ? new Columna(p, pk.ColumnName, true, pk.ShouldInsert)
            : p.GetCustomAttribute<ColumnAttribute>() is { } c ? new Columna(p, c.ColumnName, false, true) : null)
        .OfType<Columna>()
        .ToList();

    private readonly List<(string Columna, object? Valor)> _filtros = new();

    // Filtros "propiedad == valor" unidos por &&; un valor null se busca con IS NULL.
    public Table<T> Where(Expression<Func<T, bool>> predicate)
    {
        AgregarFiltro(predicate.Body);
        return this;
    }

    public Task<ModeledResponse<T>> Get()
    {
        var valores = new List<object?>();
        return Ejecutar($"SELECT * FROM {NombreTabla}{Condicion(valores)}", valores);
    }

    // Una fecha que el modelo nunca asignó (created_at) queda al valor por defecto de la base, como el id.
    public Task<ModeledResponse<T>> Insert(T model)
    {
        var columnas = Columnas.Where(c => c.Insertable && c.Propiedad.GetValue(model) is not DateTime { Ticks: 0 }).ToList();
        var marcas = columnas.Select((_, i) => $"${i + 1}");
        return Ejecutar($"INSERT INTO {NombreTabla} ({string.Join(", ", columnas.Select(c => c.Nombre))}) VALUES ({string.Join(", ", marcas)}) RETURNING *",
            columnas.Select(c => c.Propiedad.GetValue(model)).ToList());
    }

    public Task<ModeledResponse<T>> Update(T model)
    {
        var columnas = Columnas.Where(c => !c.EsClave).ToList();
        var clave = Columnas.Single(c => c.EsClave);
        var asignaciones = columnas.Select((c, i) => $"{c.Nombre} = ${i + 1}");
        var valores = columnas.Select(c => c.Propiedad.GetValue(model)).Append(clave.Propiedad.GetValue(model)).ToList();
        return Ejecutar($"UPDATE {NombreTabla} SET {string.Join(", ", asignaciones)} WHERE {clave.Nombre} = ${valores.Count} RETURNING *", valores);
    }

    public async Task Delete()
    {
        var valores = new List<object?>();
        await Ejecutar($"DELETE FROM {NombreTabla}{Condicion(valores)}", valores);
    }

    private void AgregarFiltro(Expression expresion)
    {
        if (expresion is BinaryExpression { NodeType: ExpressionType.AndAlso } y)
        {
            AgregarFiltro(y.Left);
            AgregarFiltro(y.Right);
        }
        else if (expresion is BinaryExpression { NodeType: ExpressionType.Equal } igual && NombreColumna(igual.Left) is { } columna)
        {
            _filtros.Add((columna, Expression.Lambda(igual.Right).Compile().DynamicInvoke()));
        }
        else
        {
            // Any other operator, such as != or <, throws here. In postgrest-csharp, Where also
            // accepts comparison operators and || and turns them into PostgREST filters.
            throw new NotSupportedException($"Filtro no soportado: {expresion}");
        }
    }

    private static string? NombreColumna(Expression expresion)
    {
        while (expresion is UnaryExpression { NodeType: ExpressionType.Convert } conversion)
            expresion = conversion.Operand;
        return expresion is MemberExpression { Expression: ParameterExpression } miembro
            ? Columnas.FirstOrDefault(c => c.Propiedad.Name == miembro.Member.Name)?.Nombre
            : null;
    }

    private string Condicion(List<object?> valores)
    {
        var partes = new List<string>();
        foreach (var (columna, valor) in _filtros)
        {
            if (valor == null)
            {
                partes.Add($"{columna} IS NULL");
                continue;
            }
            valores.Add(valor);
            partes.Add($"{columna} = ${valores.Count}");
        }
        return partes.Count == 0 ? "" : " WHERE " + string.Join(" AND ", partes);
    }

    private async Task<ModeledResponse<T>> Ejecutar(string sql, List<object?> valores)
    {
        await using var comando = baseDeDatos.CreateCommand(sql);
        foreach (var valor in valores)
        {
            // Una fecha sin zona viaja como UTC, igual que el JSON que el cliente real envía a PostgREST.
            comando.Parameters.Add(new NpgsqlParameter
            {
                Value = valor is DateTime { Kind: DateTimeKind.Unspecified } fecha
                    ? DateTime.SpecifyKind(fecha, DateTimeKind.Utc)
                    : valor ?? DBNull.Value
            });
        }

        var respuesta = new ModeledResponse<T>();
        await using var lector = await comando.ExecuteReaderAsync();
        while (await lector.ReadAsync())
        {
            var modelo = new T();
            foreach (var columna in Columnas)
            {
                var valor = lector[columna.Nombre];
                columna.Propiedad.SetValue(modelo, valor is DBNull ? null : valor);
            }
            respuesta.Models.Add(modelo);
        }
        return respuesta;
    }
}

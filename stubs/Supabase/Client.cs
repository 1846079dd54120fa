// Stand-in del cliente C# de Supabase (Supabase.Client): no habla con la API REST de Supabase sino directamente
// con su base de datos PostgreSQL, por Npgsql. La cadena de conexión sale de la variable de entorno
// SUPABASE_DB_CONNECTION; por defecto apunta al PostgreSQL de esta máquina.
using Npgsql;
using Supabase.Postgrest.Models;

namespace Supabase;

public class SupabaseOptions
{
    public bool AutoRefreshToken { get; set; }
    public bool AutoConnectRealtime { get; set; }
}

public class Client
{
    private readonly NpgsqlDataSource _baseDeDatos;

    public Client(string supabaseUrl, string supabaseKey, SupabaseOptions options)
    {
        _baseDeDatos = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("SUPABASE_DB_CONNECTION")
            ?? "Host=127.0.0.1;Username=valnorio;Password=valnorio;Database=valnorio");
    }

    public Table<T> From<T>() where T : BaseModel, new() => new(_baseDeDatos);
}

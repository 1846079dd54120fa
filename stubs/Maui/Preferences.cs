// Stand-in de Microsoft.Maui.Storage.Preferences: guarda los valores en un archivo JSON de la carpeta de datos
// locales del usuario, como MAUI en Windows, para que sobrevivan a un reinicio.
using System.Reflection;
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public interface IPreferences
{
    T Get<T>(string key, T defaultValue);

    void Set<T>(string key, T value);
}

public static class Preferences
{
    public static IPreferences Default { get; } = new PreferenciasEnArchivo();

    private class PreferenciasEnArchivo : IPreferences
    {
        private readonly Lock _cerrojo = new();

        private static string Ruta => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Maui", "preferences.json");

        public T Get<T>(string key, T defaultValue) =>
            Leer().TryGetValue(key, out var valor) ? valor.Deserialize<T>()! : defaultValue;

        /// <summary>
        /// Any type that JSON can serialize is stored here; MAUI Preferences accepts only simple
        /// types such as strings, numbers, bool and DateTime, and throws NotSupportedException for
        /// others.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            lock (_cerrojo)
            {
                var valores = Leer();
                valores[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(Ruta)!);
                File.WriteAllText(Ruta, JsonSerializer.Serialize(valores));
            }
        }

        private static Dictionary<string, JsonElement> Leer() => File.Exists(Ruta)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Ruta))!
            : new();
    }
}

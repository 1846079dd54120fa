// Stand-in de las partes de postgrest-csharp (Supabase.Postgrest) que usa ValnoRio: atributos de mapeo,
// BaseModel y la respuesta con modelos.
namespace Supabase.Postgrest.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute(string columnName) : Attribute
    {
        public string ColumnName { get; } = columnName;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute(string columnName, bool shouldInsert) : Attribute
    {
        public string ColumnName { get; } = columnName;
        public bool ShouldInsert { get; } = shouldInsert;
    }
}

namespace Supabase.Postgrest.Models
{
    public abstract class BaseModel
    {
    }
}

namespace Supabase.Postgrest.Responses
{
    public class ModeledResponse<T>
    {
        public List<T> Models { get; } = new();
    }
}

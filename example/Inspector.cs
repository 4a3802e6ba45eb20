using System.Reflection;

/// <summary>Reads and sets a script's fields by name, private ones too, as a scene file and the inspector do.</summary>
public static class Inspector
{
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Set(object script, string field, object value) => script.GetType().GetField(field, AnyInstance).SetValue(script, value);

    public static T Get<T>(object script, string field) => (T)script.GetType().GetField(field, AnyInstance).GetValue(script);
}

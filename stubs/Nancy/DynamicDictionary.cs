// Stand-in for Nancy 1.x written for this project: only the members it calls. Dynamic route/query/form values and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Nancy;

// Names are case-insensitive; a missing name gives a value whose HasValue is false.
public class DynamicDictionary : DynamicObject
{
    readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);

    public dynamic this[string name]
    {
        get => new DynamicDictionaryValue(RawValue(name));
        set => _values[name] = value is DynamicDictionaryValue v ? v.Value : (object)value;
    }

    public IEnumerable<string> Keys => _values.Keys;

    internal object RawValue(string name) => _values.TryGetValue(name, out var value) ? value : null;

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
        result = new DynamicDictionaryValue(RawValue(binder.Name));
        return true;
    }
}

public class DynamicDictionaryValue : DynamicObject
{
    public DynamicDictionaryValue(object value) => Value = value;

    public object Value { get; }
    public bool HasValue => Value != null;

    public override string ToString() => Value == null ? null : Convert.ToString(Value, CultureInfo.InvariantCulture);

    // Conversions to types without an operator below (enums, other numbers, ...).
    public override bool TryConvert(ConvertBinder binder, out object result)
    {
        result = ValueConverter.To(Value, binder.Type);
        return true;
    }

    T As<T>() => (T)ValueConverter.To(Value, typeof(T));

    public static implicit operator string(DynamicDictionaryValue v) => v?.ToString();
    public static implicit operator int(DynamicDictionaryValue v) => v.As<int>();
    public static implicit operator bool(DynamicDictionaryValue v) => v.As<bool>();
    public static implicit operator Guid(DynamicDictionaryValue v) => v.As<Guid>();
}

// Converts query/form strings and JSON values (dictionaries, arrays, numbers) to a target type.
internal static class ValueConverter
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static object To(object value, Type type, ICollection<string> blacklist = null)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
        if (value == null || value is string blank && blank.Trim().Length == 0 && !IsCollection(type))
            return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
        if (underlying != null) return To(value, underlying);
        if (type == typeof(string)) return Convert.ToString(value, Invariant);
        if (value is string text)
        {
            text = text.Trim();
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return ParseBool(text);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
            if (IsCollection(type)) return ToCollection(text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), type, null);
        }
        if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, Invariant));
        if (IsCollection(type) && value is IEnumerable items) return ToCollection(items, type, blacklist);
        if (value is IDictionary<string, object> members) return Populate(Activator.CreateInstance(type), members, blacklist);
        return Convert.ChangeType(value, type, Invariant);
    }

    // Sets the public settable properties named in values (any case), except blacklisted ones; values that do not convert are skipped.
    public static object Populate(object target, IDictionary<string, object> values, ICollection<string> blacklist)
    {
        var data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in values) data[pair.Key] = pair.Value;
        // A failed conversion leaves the property unset, unlike Nancy's binder, which throws a
        // ModelBindingException.
        foreach (var p in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && data.TryGetValue(p.Name, out var value)
                && !(blacklist ?? new string[0]).Contains(p.Name, StringComparer.OrdinalIgnoreCase)
                && TryTo(value, p.PropertyType, null, out var converted))
                p.SetValue(target, converted, null);
        return target;
    }

    public static bool IsCollection(Type type) =>
        type.IsArray || type.IsGenericType && new[] { typeof(List<>), typeof(IList<>), typeof(ICollection<>), typeof(IEnumerable<>) }.Contains(type.GetGenericTypeDefinition());

    public static object ToCollection(IEnumerable items, Type type, ICollection<string> blacklist)
    {
        var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
        foreach (var item in items)
            if (TryTo(item, elementType, blacklist, out var converted)) list.Add(converted);
        if (!type.IsArray) return list;
        var array = Array.CreateInstance(elementType, list.Count);
        list.CopyTo(array, 0);
        return array;
    }

    static bool TryTo(object value, Type type, ICollection<string> blacklist, out object result)
    {
        try { result = To(value, type, blacklist); return true; }
        catch (Exception) { result = null; return false; }
    }

    static bool ParseBool(string text) => text.Split(',')[0].Trim().ToLowerInvariant() switch
    {
        "true" or "on" or "1" or "yes" => true,
        "false" or "off" or "0" or "no" => false,
        _ => throw new FormatException("'" + text + "' is not a boolean.")
    };
}

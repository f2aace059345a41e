using System;

/// <summary>
/// JsonTime struct, can serialize in a json file and be converted to/from a datetime object
/// </summary>
[Serializable]
public struct JsonDateTime : IFormattable
{
    /// <summary>
    /// Stored as a Windows file time in UTC, which counts 100-nanosecond ticks since 1601, so it
    /// serializes as a plain number.
    /// </summary>
    public long value;
    public static implicit operator DateTime(JsonDateTime jdt)
    {
        return DateTime.FromFileTimeUtc(jdt.value);
    }
    public static implicit operator JsonDateTime(DateTime dt)
    {
        return new JsonDateTime { value = dt.ToFileTimeUtc() };
    }
    public string ToString(string format) => ToString(format, null);
    /// <summary>
    /// Formatting shows local time, while the stored value stays UTC.
    /// </summary>
    public string ToString(string format, IFormatProvider provider) => ((DateTime)this).ToLocalTime().ToString(format, provider);
}

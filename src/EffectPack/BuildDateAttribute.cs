/*
 * Records a build timestamp on the assembly, parsed from a fixed English date format, and reads it
 * back from a given assembly or the entry assembly.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace EffectPack;

[System.AttributeUsage(System.AttributeTargets.Assembly)]
public class BuildDateAttribute : Attribute
{
    public BuildDateAttribute(string utcDateString)
    {
        BuildDate = DateTime.ParseExact(utcDateString, "dddd, dd MMMM yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
    }
    public DateTime BuildDate { get; }
    public static DateTime? GetBuildDate(Assembly? assembly = null)
    {
        // Null when there is no entry assembly or the assembly carries no such attribute.
        return (assembly ?? Assembly.GetEntryAssembly())?.GetCustomAttribute<BuildDateAttribute>()?.BuildDate;
    }
}

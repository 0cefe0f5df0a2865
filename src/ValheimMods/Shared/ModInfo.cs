/*
 * Supplies the assembly's name, its version and a shared log source. Version prefers the
 * informational version attribute and falls back to the assembly version's first three parts, in
 * major.minor.build form. The log source is created on first use and reused after that.
 */
using System.Reflection;
using BepInEx.Logging;

namespace ValheimMods.Shared;

internal static class ModInfo
{
    public static readonly string Name = typeof(ModInfo).Assembly.GetName().Name;

    public static readonly string Version = typeof(ModInfo).Assembly
                                                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
                                                .InformationalVersion ??
                                            typeof(ModInfo).Assembly.GetName().Version.ToString(3);

    private static ManualLogSource? s_log;

    /// <summary>
    /// Created on first use.
    /// </summary>
    public static ManualLogSource Log => s_log ?? (s_log = Logger.CreateLogSource(Name));
}

/*
 * Holds the version string that ModConfig passes to ConfigSync as CurrentVersion.
 */
namespace QuaraVel;

internal static class VersionInfo
{
    public const string Version = "2.3.0";
}

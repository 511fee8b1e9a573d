/*
 * Lists target platforms numbered from zero; UpdateModel sends member names in URLs.
 */
namespace MyMemory.API.Objects.Installer;

public static class EnumPlatforms
{
    public enum Platforms
    {
        Windows = 0,
        Linux,
        macOS,
        Android,
        IOS
    }
}

/*
 * Describes one released update for a platform, with its version, release date, description and
 * whether it is critical.
 */
using System;

namespace MyMemory.API.Objects.Installer
{
    public class UpdateObject
    {
        public int Id { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public bool IsCritical { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Maps the Platform text without regard to case, so "Linux" gives Linux, and both "maxos"
        /// and "macos" give macOS. Any other text throws a plain Exception, and a null Platform
        /// throws NullReferenceException.
        /// </summary>
        public EnumPlatforms.Platforms Platform_e
        {
            get
            {
                switch(Platform.ToLower())
                {
                    case "windows": { return EnumPlatforms.Platforms.Windows; }
                    case "linux": { return EnumPlatforms.Platforms.Linux; }
                    case "maxos":
                    case "macos": { return EnumPlatforms.Platforms.macOS; }
                    case "android": { return EnumPlatforms.Platforms.Android; }
                    case "ios": { return EnumPlatforms.Platforms.IOS; }
                    default: { throw new Exception(); }
                }
            }
        }
    }
}

// Stand-in for the ManagedConfig library: the encoding profile settings the usage events read.
namespace ManagedConfig
{
    public class EncodingProfilesConfig
    {
        public static EncodingProfilesConfig Instance { get; } = new EncodingProfilesConfig();

        public string AudioProfile { get; set; } = string.Empty;
        public string VideoProfile { get; set; } = string.Empty;
    }
}

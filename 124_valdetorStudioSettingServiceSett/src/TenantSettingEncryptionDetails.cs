/*
 * Holds a key and an initialization vector as raw byte arrays.
 */
namespace valdetor.Studio.SettingService.Settings
{
    public class TenantSettingEncryptionDetails
    {
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
    }
}


/*
 * Holds the server address, port, encryption type, credentials and sender identity for sending
 * mail over SMTP; ServerAddress, Port and FromAddress must be set whenever an instance is created.
 */
namespace valdetor.Studio.Helpers
{
    public record SMTPServerSettings
    {
        public required string ServerAddress { get; set; }

        public required int Port { get; set; }

        public SMTPEncryptionType EncryptionType { get; set; }

        public string? Username { get; set; }

        public string? Password { get; set; }

        public bool DisableAuthentication { get; set; } = false;

        public required string FromAddress { get; set; }

        public string? FromDisplayName { get; set; }
    }
}

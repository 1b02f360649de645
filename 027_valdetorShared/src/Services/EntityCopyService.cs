/*
 * Turns copied text, given directly or read from a clipboard, into CopyEntitySettings and checks
 * that it fits the kind of entity being pasted into. Parse errors and mismatches are shown through
 * an optional MessageService and give a null result instead of an exception.
 */
using System;
using System.Threading.Tasks;
using valdetor.Shared.Services.Copy;
using valdetor.Super.Components.Toast;

namespace valdetor.Shared.Services
{
    public class EntityCopyService
    {
        /// <summary>
        /// Runs synchronously, and the Task only wraps the finished result.
        /// </summary>
        public Task<CopyEntitySettings> GetCopyEntityFromClipboard(string settingString, CopyEntity entity, MessageService messageService = null)
        {
            try
            {
                var settings = CopyEntitySettings.LoadFromString(settingString);
                if (!ValidateSettings(settings, entity, out var message))
                {
                    messageService?.ShowToast(new ToastMessage
                    {
                        Content = message,
                        Type = Super.Components.Toast.EToastType.Error,
                        Timeout = 3000
                    });
                    return Task.FromResult<CopyEntitySettings>(null);
                }

                return Task.FromResult(settings);
            }
            catch (Exception ex)
            {
                messageService?.ShowError($"Invalid {entity}", ex);
                return Task.FromResult<CopyEntitySettings>(null);
            }
        }

        public async Task<CopyEntitySettings> GetCopyEntityFromClipboard(ClipboardService clipboard, CopyEntity entity, MessageService messageService = null)
        {
            var settingString = await clipboard.ReadTextAsync();
            return await GetCopyEntityFromClipboard(settingString, entity, messageService);
        }

        private bool ValidateSettings(CopyEntitySettings settings, CopyEntity entity, out string message)
        {
            if (settings == null)
            {
                message = "Unable to parse JSON text";
                return false;
            }

            // Every flag set in settings.Type must also be set in entity: with entity 0b0110, type
            // 0b0010 passes, while type 0b1010 masks to 0b0010 and is rejected. A type of zero
            // always passes.
            if ((settings.Type & entity) != settings.Type)
            {
                message = $"Pasted JSON text is not for {entity}";
                return false;
            }

            message = string.Empty;
            return true;
        }
    }
}

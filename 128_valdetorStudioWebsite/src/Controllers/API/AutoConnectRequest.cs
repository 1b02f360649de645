/*
 * Request body for auto-connect, naming a tenant and an optional conversation.
 */
using System;

namespace valdetor.Studio.Website.Controllers.API
{
    public class AutoConnectRequest
    {
        public Guid TenantId { get; set; }

        public Guid UserId { get; set; }

        public string ConversationId { get; set; }
    }
}

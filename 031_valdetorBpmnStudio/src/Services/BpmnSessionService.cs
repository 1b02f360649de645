using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Authorization;

namespace valdetor.BpmnStudio.Services
{
    /// <summary>
    /// Who is working in the BPMN studio (registered scoped, one per user session): the signed-in
    /// user and the tenant the diagrams are scoped to.
    /// </summary>
    public partial class BpmnSessionService
    {
        private readonly AuthenticationStateProvider _authenticationStateProvider;

        public BpmnSessionService(AuthenticationStateProvider authenticationStateProvider)
        {
            _authenticationStateProvider = authenticationStateProvider;
        }

        /// <summary>The signed-in user's valdetor id, or Guid.Empty when it cannot be resolved.</summary>
        public async Task<Guid> GetCurrentUserIdAsync()
        {
            var state = await _authenticationStateProvider.GetAuthenticationStateAsync();
            return state.User.GetValdetorUserId() ?? Guid.Empty;
        }
    }
}

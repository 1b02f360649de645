/*
 * Settings type for the ValdetorUI scheme; it adds nothing to AuthenticationSchemeOptions.
 */
namespace valdetor.Authorization;

using Microsoft.AspNetCore.Authentication;

public class ValdetorUIAuthenticationOptions : AuthenticationSchemeOptions
{
}

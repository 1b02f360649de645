/*
 * Empty component class in the library's root namespace. Its using directives apply only inside
 * this file.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
namespace valdetor.Blazor.Components;

public class _Imports : ComponentBase
{
}

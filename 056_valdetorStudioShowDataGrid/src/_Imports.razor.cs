using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Types;
using System.Dynamic;

namespace valdetor.Studio.ShowDataGrid;
/// <summary>
/// Empty component class in the namespace; it adds no behaviour, and the using directives above
/// only apply within this file.
/// </summary>
public partial class _Imports
{
}

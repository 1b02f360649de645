using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using valdetor.Engine.ComponentExecutor;
using valdetor.Engine.Database;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Column;
using valdetor.Engine.Model.FilterAndCalculator;
using valdetor.Engine.Model.Formula;
using valdetor.Engine.Model.Grid;
using valdetor.Studio.Model;
using valdetor.Studio.Publish;
using valdetor.Super.Components.FilterSelector;
using valdetor.Types;
using System.Dynamic;
using static valdetor.Engine.Model.Column.CategorizationConfig;

namespace valdetor.Studio.ShowDataGrid;
/// <summary>
/// Empty component class in the namespace; it adds no behaviour, and the using directives above
/// only apply within this file.
/// </summary>
public class _Imports : ComponentBase
{
}

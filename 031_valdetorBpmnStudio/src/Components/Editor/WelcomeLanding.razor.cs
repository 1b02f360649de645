/*
 * Code-behind for the welcome page: it loads up to ten recently opened diagrams for the current
 * tenant and lets the user create a new draft diagram, then opens it in the editor. The fields
 * hold the state the markup shows: the recents list, the loading and creating flags, and the name
 * and description typed into the new-diagram dialog. The tenant id resolved during initialization
 * is also checked by OnCreate, which does nothing until a tenant is known.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared;

namespace valdetor.BpmnStudio.Components.Editor;

/// <summary>
/// Welcome landing page with a "New diagram" flow and a "Recently opened" card
/// populated from BpmnAuditEventRepository.ListRecentlyOpenedAsync.
/// </summary>
public partial class WelcomeLanding : ComponentBase
{
	private bool _newDialogOpen;
	private bool _creating;
	/// <summary>
	/// Stays null when there is no application state, no tenant, or the load throws; _loading tells
	/// these cases apart from a load still in progress.
	/// </summary>
	private List<BpmnRecentDiagram>? _recents;
	private bool _loading = true;
	private Guid _tenantId = Guid.Empty;
	private string _newName = "";
	private string _newDescription = "";

	[CascadingParameter]
	public ValdetorApplicationState ApplicationState { get; set; }

	protected override async Task OnInitializedAsync()
	{
		try
		{
			if (ApplicationState == null)
				return;

			_tenantId = await BpmnSession.EnsureTenantLoadedAsync(ApplicationState);
			if (_tenantId == Guid.Empty)
				return;

			var userId = await BpmnSession.GetCurrentUserIdAsync();
			// An unknown user is passed to the query as null, not as Guid.Empty.
			Guid? userIdForFilter = userId != Guid.Empty ? userId : null;
			_recents = await DbService.Database.BpmnAuditEvents
				.ListRecentlyOpenedAsync(_tenantId, userIdForFilter, 10);
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Failed to load Welcome recents");
		}
		finally
		{
			// Runs on every path, including the early returns, so the page never stays in the
			// loading state.
			_loading = false;
		}
	}

	private void Open(Guid diagramId)
	{
		Nav.NavigateTo($"/bpmn/editor/{diagramId}");
	}

	private void OpenNewDialog()
	{
		_newName = "";
		_newDescription = "";
		_newDialogOpen = true;
	}

	private void CloseNewDialog()
	{
		_newDialogOpen = false;
	}

	private async Task OnCreate()
	{
		// Blocks blank names, a missing tenant, and double submits: _creating is set before the
		// first await, so a second click during the save returns here.
		if (_tenantId == Guid.Empty || _creating || string.IsNullOrWhiteSpace(_newName))
			return;

		_creating = true;
		try
		{
			var userId = await BpmnSession.GetCurrentUserIdAsync();
			var nullableUserId = userId != Guid.Empty ? (Guid?)userId : null;

			var entity = new TblBpmnDiagram
			{
				BpmnDiagramId = Guid.NewGuid(),
				TenantId = _tenantId,
				ProjectId = ApplicationState.GetCurrentProjectIdOrDefault(),
				Name = _newName.Trim(),
				Description = string.IsNullOrWhiteSpace(_newDescription) ? null : _newDescription.Trim(),
				LifecycleState = "Draft",
				OwnerUserId = nullableUserId,
				CreatedAt = DateTime.UtcNow,
				CreatedByUserId = nullableUserId,
			};

			// Minimal starter content: one process with a single start event, drawn as a 36 by 36
			// shape at 150,150.
			var starter =
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
				"<bpmn:definitions xmlns:bpmn=\"http://www.omg.org/spec/BPMN/20100524/MODEL\"\r\n" +
				"                  xmlns:bpmndi=\"http://www.omg.org/spec/BPMN/20100524/DI\"\r\n" +
				"                  xmlns:dc=\"http://www.omg.org/spec/DD/20100524/DC\"\r\n" +
				"                  xmlns:di=\"http://www.omg.org/spec/DD/20100524/DI\"\r\n" +
				"                  id=\"Definitions_1\"\r\n" +
				"                  targetNamespace=\"http://bpmn.io/schema/bpmn\">\r\n" +
				"  <bpmn:process id=\"Process_1\" isExecutable=\"false\">\r\n" +
				"    <bpmn:startEvent id=\"StartEvent_1\" />\r\n" +
				"  </bpmn:process>\r\n" +
				"  <bpmndi:BPMNDiagram id=\"BPMNDiagram_1\">\r\n" +
				"    <bpmndi:BPMNPlane id=\"BPMNPlane_1\" bpmnElement=\"Process_1\">\r\n" +
				"      <bpmndi:BPMNShape id=\"StartEvent_1_di\" bpmnElement=\"StartEvent_1\">\r\n" +
				"        <dc:Bounds x=\"150\" y=\"150\" width=\"36\" height=\"36\" />\r\n" +
				"      </bpmndi:BPMNShape>\r\n" +
				"    </bpmndi:BPMNPlane>\r\n" +
				"  </bpmndi:BPMNDiagram>\r\n" +
				"</bpmn:definitions>";

			var created = await DbService.Database.BpmnDiagrams
				.CreateWithInitialRevisionAsync(entity, starter, nullableUserId);

			// On a null result the method returns with no navigation, and the finally block still
			// closes the dialog.
			if (created == null)
				return;

			// The details argument is a hand-built JSON string; HTML-encoding the name turns its
			// quotes into &quot;, so a quote in the name does not end the JSON value.
			await DbService.Database.BpmnAuditEvents.LogAsync(
				_tenantId,
				created.BpmnDiagramId,
				"Created",
				nullableUserId,
				$"{{\"name\":\"{System.Net.WebUtility.HtmlEncode(created.Name)}\"}}");

			Nav.NavigateTo($"/bpmn/editor/{created.BpmnDiagramId}");
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Failed to create new BPMN diagram from Welcome");
		}
		finally
		{
			// Runs after success, failure or early return, so the dialog closes even when creation
			// failed.
			_creating = false;
			_newDialogOpen = false;
		}
	}

	private string FormatTimestamp(DateTime utc)
	{
		var local = utc.ToLocalTime();
		var now = DateTime.Now;
		var span = now - local;
		// Example: 90 minutes ago fails the minute test, and TotalHours 1.5 is cut to "1 hr ago".
		// 36 hours gives days 1 and the singular text, while 3 days uses the plural. A future time
		// gives a negative span and shows as just now.
		if (span.TotalSeconds < 60) return L["Common.Time.JustNow"];
		if (span.TotalMinutes < 60) return string.Format(L["Common.Time.MinAgo"], (int)span.TotalMinutes);
		if (span.TotalHours < 24) return string.Format(L["Common.Time.HrAgo"], (int)span.TotalHours);
		if (span.TotalDays < 7)
		{
			var days = (int)span.TotalDays;
			return string.Format(days >= 2 ? L["Common.Time.DaysAgo"].Value : L["Common.Time.DayAgo"].Value, days);
		}
		// From seven days on, the absolute local time is shown.
		return local.ToString("yyyy-MM-dd HH:mm");
	}
}

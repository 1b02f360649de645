/*
 * Shows an always-open warning dialog and, unless the user dismisses it in time, signs the user
 * out. The first render starts a one-shot timer of TimeoutDuration milliseconds. Closing the
 * dialog or pressing its button stops and disposes that timer and then raises OnClose, leaving the
 * parent to remove the dialog. If the timer fires first, LogoutUser logs a timeout action,
 * disposes the application-wide timeout timer and forces a full page load of the sign-out URL from
 * GenerateSignoutEndpoint.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Timeout
{
  public class InactiveTimeoutDialog : ComponentBase, IDisposable
  {
    [Inject]
    public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    [Inject]
    public required ILogger<InactiveTimeoutDialog> Log { get; set; }

    /// <summary>
    /// Null until the first render; after that it is the only handle through which Dispose and
    /// HandleOnCloseDialog cancel the pending sign-out.
    /// </summary>
    public System.Timers.Timer TimerObject { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    public NavigationManager Navigator { get; set; }

    [Inject]
    public required ActionLogScopedService ActionLogScoped { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }
    /// <summary>
    /// Delay in milliseconds before sign-out, so 30000 is 30 seconds. It is read once, when the
    /// timer is built, so changing it after the first render has no effect.
    /// </summary>
    public int TimeoutDuration { get; set; } = 30000;

    public void Dispose()
    {
      // Stopping here keeps the elapsed handler from signing the user out after the component has
      // left the page.
      TimerObject?.Stop();
      TimerObject?.Dispose();
    }

    public async Task HandleOnCloseDialog()
    {
      // The timer is stopped before OnClose, so a sign-out cannot fire while the parent is
      // handling the close.
      TimerObject?.Stop();
      TimerObject?.Dispose();

      await OnClose.InvokeAsync(EventCallback.Empty);
    }

    protected override void OnAfterRender(bool firstRender)
    {
      if (firstRender)
      {
        TimerObject = new System.Timers.Timer(TimeoutDuration);

        TimerObject.Elapsed += new(LogoutUser);
        // Elapsed fires only once, so the user is signed out at most once per dialog instance.
        TimerObject.AutoReset = false;
        TimerObject.Start();
      }
    }

    /// <summary>
    /// Elapsed is raised on a timer thread rather than the renderer's, so navigation goes through
    /// InvokeAsync. The caught exceptions cover a circuit or component that is already gone when
    /// the handler runs.
    /// </summary>
    private async void LogoutUser(Object sender, System.Timers.ElapsedEventArgs e )
    {
      try
      {
        ActionLogScoped.LogSimpleAction("Timeout", ApplicationState.CurrentLocationURL, "User");
        var redirectUrl = Navigator?.BaseUri + "timeout";
        var baseLogoutUrl = this.GenerateSignoutEndpoint();
        ApplicationState.DisposeApplicationTimeoutTimer();
        // With OpenIdConnect the target is Account/Signout?timeoutredirecturl= followed by BaseUri
        // and timeout, resolved against the base URI. forceLoad makes the browser request it from
        // the server instead of routing inside the app.
        await this.InvokeAsync(() => Navigator?.NavigateTo( baseLogoutUrl + "?timeoutredirecturl=" + redirectUrl, forceLoad: true));
      }
      catch (Microsoft.JSInterop.JSDisconnectedException)
      {
        Log.LogWarning("Session timeout signout skipped: circuit already disconnected.");
      }
      catch (ObjectDisposedException)
      {
        Log.LogWarning("Session timeout signout skipped: component already disposed.");
      }
    }

    private string GenerateSignoutEndpoint()
    {
      // Only OpenIdConnect yields a path. None and any other method give an empty string, leaving
      // just the query string as the navigation target.
      switch (CyraNexStaticInfo.AuthenticationMethod)
      {
        case AuthenticationType.None:
          return string.Empty;
        case AuthenticationType.OpenIdConnect:
          return "Account/Signout";
      }
      return string.Empty;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<SuperDialog>(0);
      builder.AddComponentParameter(1, "Width", "450px");
      builder.AddComponentParameter(2, "IsDialogShown", true);
      builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));

      builder.AddAttribute(4, "Header", new RenderFragment(header =>
      {
        header.OpenElement(5, "div");
        header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
        header.AddContent(7, L["Timeout.InactiveTitle"].Value);
        header.CloseElement();
      }));

      builder.AddAttribute(8, "Body", new RenderFragment(body =>
      {
        body.OpenElement(9, "div");
        body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full");
        body.OpenElement(11, "div");
        body.AddAttribute(12, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
        body.AddAttribute(13, "for", "templateTitle");
        body.AddContent(14, L["Timeout.SessionWillTimeout"].Value);
        body.CloseElement();
        body.CloseElement();
      }));

      builder.AddAttribute(15, "Footer", new RenderFragment(footer =>
      {
        footer.OpenElement(16, "div");
        footer.AddAttribute(17, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
        footer.OpenComponent<SuperButton>(18);
        footer.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
        footer.AddAttribute(20, "ChildContent", new RenderFragment(content =>
        {
          content.AddContent(21, L["Timeout.KeepSessionActive"].Value);
        }));
        footer.CloseComponent();
        footer.CloseElement();
      }));

      builder.CloseComponent();
    }
  }
}

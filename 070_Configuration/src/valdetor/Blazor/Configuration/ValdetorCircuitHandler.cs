using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace valdetor.Blazor.Configuration;

/// <summary>
/// A custom circuit handler for managing server-side Blazor circuits specific to the valdetor framework.
/// </summary>
/// <remarks>
/// This handler extends the default <see cref="CircuitHandler"/> and provides additional functionality,
/// including application-specific management of server sessions within the valdetor application ecosystem.
/// It overrides methods to perform custom logic during circuit lifecycle events such as circuit opening and closing.
/// </remarks>
public class ValdetorCircuitHandler : CircuitHandler
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ValdetorCircuitHandler"/> class.
	/// </summary>
	/// <param name="serviceProvider">
	/// The service provider used to resolve required dependencies, such as the <see cref="ServerSession"/>.
	/// </param>
	/// <exception cref="ArgumentNullException">
	/// Thrown when the required <see cref="ServerSession"/> dependency cannot be resolved from the service provider.
	/// </exception>
	public ValdetorCircuitHandler(IServiceProvider serviceProvider)
	{
		// The session is resolved from the same scope as the circuit, so each circuit gets its own
		// session instance.
		var serverSession = serviceProvider.GetService<ServerSession>();

		if (serverSession == null)
			throw new ArgumentNullException(nameof(serverSession), "A valid ServerSession is required when starting a blazor connection.");

		ServerSession = serverSession;
	}

	/// <summary>
	/// Gets the <see cref="ServerSession"/> associated with the current circuit handler instance.
	/// </summary>
	/// <value>
	/// The server session that tracks the application-specific data, state, and services tied to the current client.
	/// </value>
	public ServerSession ServerSession
	{
		// Set only in the constructor, and never null after construction succeeds.
		get;
		private set;
	}

	/// <summary>
	/// Called when a new <see cref="Circuit"/> is opened.
	/// Associates the circuit with the current <see cref="ServerSession"/>.
	/// </summary>
	public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
	{
		// The source is handed to the session, which becomes its owner. The registered callback
		// below does nothing, so cancelling the source has no effect here.
		var cancelTokenSource = new CancellationTokenSource();
		ServerSession.SetCircuit(circuit, cancelTokenSource);
		var linkedToken = cancelTokenSource.Token;
		linkedToken.Register(() =>
		{
		});
		return Task.CompletedTask;
	}

	/// <summary>
	/// Logs that the connection of a <see cref="Circuit"/> went down.
	/// </summary>
	public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
	{
		Log.Debug("Blazor circuit connection down: {CircuitId}", circuit.Id);
		return base.OnConnectionDownAsync(circuit, cancellationToken);
	}

	/// <summary>
	/// Handles the event triggered when an opened <see cref="Circuit"/> is closing.
	/// Logs the circuit together with the tenant, user and project of the session.
	/// </summary>
	public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
	{
		// The session members use null-conditional access, so a missing value logs as empty and
		// does not throw during shutdown.
		Log.Debug("Blazor circuit closed: {CircuitId} (TenantId={TenantId} UserId={UserId} CurrentProjectId={CurrentProjectId})", circuit.Id, ServerSession?.TenantId, ServerSession?.UserId, ServerSession?.CurrentProjectId);
		return base.OnCircuitClosedAsync(circuit, cancellationToken);
	}
}

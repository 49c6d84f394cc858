/*
 * Tracks whether the application is active, keeping the state in an int updated with atomic
 * operations. SetActive swaps the value and acts only on a real change, logging it and calling
 * each ActiveChanged subscriber in turn.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

// Service notifying about current app state.
public sealed class ApplicationLifecycleService : IApplicationLifecycleService {
	#region private - Variables
	private readonly ILogger<ApplicationLifecycleService> logger;
	/// <summary>
	/// Stored as an int because Interlocked and Volatile work on it; 1 means active, and the
	/// service starts active.
	/// </summary>
	private int isActive = 1;
	#endregion

	#region public - Constructors
	public ApplicationLifecycleService(ILogger<ApplicationLifecycleService> logger) {
		this.logger = logger;
		}
	#endregion

	#region public - Properties
	public bool IsActive => Volatile.Read(ref isActive) == 1;
	#endregion

	#region public - Events
	public event Action<bool> ActiveChanged;
	#endregion

	#region public - Methods
	public void SetActive(bool isActive) {
		var value = (isActive ? 1 : 0);
		// Exchange returns the previous value atomically, so calling SetActive(true) while already
		// active returns early and raises nothing.
		var oldState = Interlocked.Exchange(ref this.isActive, value);
		if(oldState == value) {
			return;
			}

		logger.LogInformation("Stan aplikacji został zmieniony na {ApplicationState}", isActive ? "aktywny" : "w tle");
		// Subscribers are called one by one so an exception from one is logged and the rest still
		// run.
		foreach(var d in ActiveChanged?.GetInvocationList() ?? Array.Empty<Delegate>()) {
			try {
				((Action<bool>)d)(isActive);
				}
			catch(Exception e) {
				logger.LogError(e, "Błąd podczas obsługi zmiany stanu aplikacji");
				}
			}
		}
	#endregion
	}

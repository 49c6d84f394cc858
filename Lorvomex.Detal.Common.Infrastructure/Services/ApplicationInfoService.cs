/*
 * Supplies fixed application identity strings; only BuildVersion depends on the injected
 * environment info and falls back to "n/a" when that info or its value is null.
 */
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

public class ApplicationInfoService : IApplicationInfoService {
	private readonly IEnvironmentSpecificInfo environmentSpecificInfo;

	public ApplicationInfoService(IEnvironmentSpecificInfo environmentSpecificInfo) {
		this.environmentSpecificInfo = environmentSpecificInfo;
	}

	public string ManufacturerName => "Lorvomex";

	public string ApplicationName => "Lorvomex Detal";

	public string ApplicationVersion => "2026.4";

	/// <summary>
	/// For example, this yields "Lorvomex Detal 2026.4".
	/// </summary>
	public string ApplicationFullName => $"{ApplicationName} {ApplicationVersion}";

	public string BuildVersion => environmentSpecificInfo?.BuildVersion ?? "n/a";

	public string PolcardProtocolVersion => "0047513";
	}

/*
 * One permission entry with its group, display name and access flag.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users.Models;

[ExcludeFromCodeCoverage]
public class PermissionModel
{
	public string Group { get; init; }
	public Permission Permission { get; init; }
	public string Name { get; init; }
	/// <summary>
	/// The only settable property, so access can be toggled after creation.
	/// </summary>
	public bool HasAccess { get; set; }
}

/*
 * Creates each database schema listed by the scheme container. It runs SQL scripts stored as
 * embedded resources, substituting the schema name for the @SchemaName placeholder as text before
 * execution. Permissions are granted only when the create script reports true.
 */
using System;
using System.Linq;
using Dapper;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.DataAccess.Services;

public class SchemeCreator(ISchemeContainer schemeContainer, DapperRepository dapperRepository) : ISchemeCreator
{
	private const string SCRIPT_NAMESPACE = "Lorvomex.Detal.DataAccess.Resources.Scripts";

	private const string SCRIPT_CREATE_SCHEME = "CreateSchema";

	private const string SCRIPT_GRANT_PERMISSION = "GrantPermissionsToScheme";

	private const string PARAM_SCHEME = "@SchemaName";

	private readonly ISchemeContainer schemeContainer = schemeContainer;

	private readonly DapperRepository dapperRepository = dapperRepository;

	public void Create()
	{
		// Returns early when the container, its list, or the list's contents are missing or empty,
		// so the resource lookup never happens.
		if (schemeContainer?.Schemes == null || !schemeContainer.Schemes.Any())
		{
			return;
		}

		var manager = new System.Resources.ResourceManager(SCRIPT_NAMESPACE, GetType().Assembly);
		using System.Resources.ResourceSet resourceSet =
			manager.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true);
		foreach (var scheme in schemeContainer.Schemes)
		{
			// The placeholder is replaced in the script text, so the script receives the name as
			// literal SQL, not as a bound parameter. Its first result column is read as a bool and
			// gates the grant script.
			if (dapperRepository.DbConnection.QueryFirst<bool>(manager.GetString(SCRIPT_CREATE_SCHEME)
									   .Replace(PARAM_SCHEME, scheme)))
			{
				dapperRepository.DbConnection.Execute(manager.GetString(SCRIPT_GRANT_PERMISSION)
										  .Replace(PARAM_SCHEME, scheme));
			}
		}
	}
}

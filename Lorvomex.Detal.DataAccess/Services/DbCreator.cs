/*
 * Brings a database module up to its declared version one version step at a time. For each version
 * above the number stored for the module's Guid, it runs the creators tagged with that version
 * outside a transaction, then the module's before-actions. It then opens a serializable scope,
 * executes the embedded SQL resources for that version, runs the creators again inside the scope
 * and saves the new version number, committing only if all of these succeed. After-actions run
 * once the scope has committed. Any failure is logged, wrapped in DbUpdateException and stops all
 * later versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Exceptions;
using Lorvomex.Detal.DataAccess.Modules.ModuleVersion;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.DataAccess.Services;

/// <summary>
///     Serwis służący do wdrażania modułów bazy danych.
/// </summary>
public class DbCreator : IDbCreator
{
    private readonly ILogger<DbCreator> _logger;
    /// <summary>
    /// Supplies both the transaction scope and the command execution used for each SQL script.
    /// </summary>
    private readonly DapperRepository _dapperRepository;
    private readonly IModuleSqlVersionRepository _moduleSqlVersionRepository;

    /// <summary>
    ///     Creates new instance of <see cref="DbCreator" /> class.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="dapperRepository">Dapper repository</param>
    /// <param name="moduleSqlVersionRepository">Module sql repository.</param>
    public DbCreator(ILogger<DbCreator> logger, DapperRepository dapperRepository, IModuleSqlVersionRepository moduleSqlVersionRepository)
    {
        _logger = logger;
        _dapperRepository = dapperRepository;
        _moduleSqlVersionRepository = moduleSqlVersionRepository;
    }

    /// <inheritdoc />
    public async Task InstallSqlModule(ISqlModuleDefinition module)
    {
        try
        {
            _logger.LogInformation("Rozpoczęto weryfikację modułu {ModuleDescription}", module.ModuleDescription);
            // Versions start at 1, so a stored 0 makes every step run; for example, a stored 2
            // with DbVersion 4 installs only 3 and then 4.
            var currentDbVersion = _moduleSqlVersionRepository.RetrieveVersionByGuid(module.ModuleGuid);
            for (var version = 1; version <= module.DbVersion; version++)
            {
                if (currentDbVersion >= version)
                {
                    continue;
                }
                await InstallSqlModuleVersion(version, module);
                _logger.LogInformation("Konwersja modułu {ModuleDescription} do wersji {Version} została zakończona sukcesem", module.ModuleDescription, version);
            }
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Konwersja modułu {ModuleDescription} została przerwana", module.ModuleDescription);
            // Callers always receive DbUpdateException with the original error as its inner
            // exception, and the finally log still runs.
            throw new DbUpdateException(
                $"Konwersja modułu {module.ModuleDescription} została przerwana",
                e
                );
        }
        finally
        {
            _logger.LogInformation("Zakończono weryfikację modułu {ModuleDescription}", module.ModuleDescription);
        }
    }

    private async Task InstallSqlModuleVersion(int version, ISqlModuleDefinition module)
    {
        _logger.LogInformation("Rozpoczęto konwersję modułu {ModuleDescription} do wersji {version}", module.ModuleDescription, version);
        try
        {
            // A creator takes part in a version only if its DbVersions list contains that exact
            // number.
            var creators = module
                .Creators
                .Where(x => x.DbVersions.Contains(version))
                .ToList();

            // This runs before the scope is opened, so its work is not rolled back if a later step
            // fails.
            RunOutOfScope(version, creators);

            if (module.ActionsBeforeVersion.TryGetValue(version, out var actionsBeforeVersion))
            {
                actionsBeforeVersion.ForEach(x => x.Invoke());
            }           

            // The version number is saved inside the same scope, so the stored version only
            // advances when the SQL objects and the in-scope creators have all succeeded.
            using (var scope = await _dapperRepository.BeginScope(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    ScanAndInstallSqlObjects(version, module.GetType().Assembly, module.SqlFilesNamespace);
                    RunInScope(version, creators);
                    _moduleSqlVersionRepository.SaveDbVersion(module.ModuleGuid, version, module.ModuleDescription);
                    scope.Commit();
                }
                catch
                {
                    scope.Rollback();
                    throw;
                }

                // After-actions run only after Commit. If one of them throws, the version is
                // already saved, so the step is not repeated on the next run.
                if (module.ActionsAfterVersion.TryGetValue(version, out var actionsAfterVersion))
                {
                    actionsAfterVersion.ForEach(x => x.Invoke());
                }
            }
        }
        catch (Exception)
        {
            _logger.LogCritical("Nie udało się wykonać konwersji modułu {ModuleDescription} do wersji {version}", module.ModuleDescription, version);
            throw;
        }
    }

    private void ScanAndInstallSqlObjects(int version, Assembly assembly, string sqlNamespace)
    {
        // Object categories are installed in ascending order of the SqlObject enum's underlying
        // values, so that order decides which kinds of objects exist before the others.
        var sqlObjectTypes = new ArrayList(Enum.GetValues(typeof(SqlObject)));
        // For example, version 7 gives "007", so the resources may sit under either "_007" or
        // "_7".
        var fillVersion = version.ToString().PadLeft(3, '0');
        var allNamaes = assembly.GetManifestResourceNames();
        // The whole scan is skipped when no resource name mentions this version under the
        // namespace.
        if (allNamaes.Any(x => x.Contains($"{sqlNamespace}._{version}.") || x.Contains($"{sqlNamespace}._{fillVersion}.")))
        {
            foreach (SqlObject objType in sqlObjectTypes)
            {
                ResourceManager resourceManager = null;
                // The zero-padded name wins when both exist, so only one resource base name is
                // loaded for each object type.
                if (allNamaes.Any(x => x.Contains($"{sqlNamespace}._{fillVersion}.{objType}")))
                {
                    resourceManager = new ResourceManager($"{sqlNamespace}._{fillVersion}.{objType}", assembly);
                }
                else if (allNamaes.Any(x => x.Contains($"{sqlNamespace}._{version}.{objType}")))
                {
                    resourceManager = new ResourceManager($"{sqlNamespace}._{version}.{objType}", assembly);
                }
                else
                {
                    continue;
                }

                InstallSqlObject(resourceManager);
            }
        }
    }

    private void InstallSqlObject(ResourceManager resourceManager)
    {
        // The resource set is read with createIfNotExists and tryParents, so the neutral resources
        // are found when no set exists for the current culture.
        using (var resourceSet = resourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true))
        {
            foreach (DictionaryEntry entry in resourceSet)
            {
                try
                {
                    var strSql = Convert.ToString(entry.Value);
                    // Each resource value is wrapped in its own BEGIN/COMMIT, and afterwards the
                    // session isolation level is set back to serializable.
                    strSql = $"BEGIN TRANSACTION;\n{strSql}";
                    strSql = $"{strSql}\nCOMMIT TRANSACTION;";
                    strSql = $"{strSql}\nSET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";

                    _dapperRepository.UseTimeout(0, repository => repository.ExecuteCommand(strSql));
                }
                catch
                {
                    // The resource key is logged so the failing script can be identified, then the
                    // error is rethrown to roll back the version's scope.
                    _logger.LogError("Wystąpił błąd podczas instalowania obiektu Sql {SqlObject}", entry.Key);
                    throw;
                }
            }
        }
    }

    private void RunOutOfScope(int version, List<ISqlCreatorDefinition> creators)
    {
        foreach (var creator in creators)
        {
            creator.RunOutOfScope(version);
        }
    }

    /// <summary>
    /// The in-scope hook runs after the SQL objects of the same version, inside the transaction
    /// that records the version.
    /// </summary>
    private void RunInScope(int version, List<ISqlCreatorDefinition> creators)
    {
        foreach(var creator in creators)
        {
            creator.RunInScope(version);
        }
    }
}

/*
 * Installs the database's SQL modules and records the installation. Install first creates the
 * schemas, then installs each module definition one at a time. MarkAsInstalled writes "1" under a
 * fixed file/section/key entry in [HM].[INIFILE].
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;

namespace Lorvomex.Detal.DataAccess.Services;

public class SqlModulesInstaller(
		IDbCreator dbCreator,
		IConnectionContainer connectionContainer,
		ISchemeCreator schemeCreator,
		IEnumerable<ISqlModuleDefinition> sqlModules)
		: ISqlModulesInstaller
{
	private const string FILE = "SMARTPOS";

	private const string SECTION = "DB";

	private const string KEY = "INIT";

	private const string TEXT = "1";

	private readonly IDbCreator dbCreator = dbCreator;
	private readonly IConnectionContainer connectionContainer = connectionContainer;
	private readonly ISchemeCreator schemeCreator = schemeCreator;
	private readonly IEnumerable<ISqlModuleDefinition> sqlModules = sqlModules;

	public async Task Install()
	{
		// Schemas are created before any module is installed.
		schemeCreator.Create();

		// Each module is awaited before the next starts, so modules install one after another in
		// enumeration order.
		foreach (var sqlModule in sqlModules)
		{
			await dbCreator.InstallSqlModule(sqlModule);
		}
	}

	public void MarkAsInstalled()
	{
		// Works as an upsert: it looks up the current value for the file/section/key triple and
		// inserts a row when none exists, otherwise overwrites the existing row's text with @Text.
		connectionContainer.SqlConnection.Execute(@"
			DECLARE @Data nvarchar(1) = (SELECT TOP(1) [inifile].[napis] FROM [HM].[INIFILE] inifile WHERE [inifile].[plik] = @File AND [inifile].[sekcja] = @Section AND [inifile].[klucz] = @Key)
			
			IF @Data IS NULL 
				INSERT INTO [HM].[INIFILE] ([plik], [sekcja], [klucz], [napis]) VALUES (@File, @Section, @Key, @Text)
			ELSE
				UPDATE [HM].[INIFILE]
				SET [napis] = @Text 
				WHERE [inifile].[plik] = @File AND [inifile].[sekcja] = @Section AND [inifile].[klucz] = @Key", new { File = FILE, Section = SECTION, Key = KEY, Text = TEXT });
	}
}

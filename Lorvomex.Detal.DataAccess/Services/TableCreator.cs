/*
 * Turns table definitions into SQL Server DDL and runs it through the repository. CreateTable
 * builds one CREATE TABLE statement from the definition's initial migration. MigrateTable replays
 * a version's migration entities in order, issuing a separate ALTER TABLE per entity. RenameTable
 * renames a table through sp_rename.
 */
using System;
using System.Linq;
using System.Text;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Migrations;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.DataAccess.Services;

public class TableCreator(IDapperRepository dapperRepository) : ITableCreator
{
	private readonly IDapperRepository dapperRepository = dapperRepository;

	/// <summary>
	/// Every entity of the initial migration must be a CreateColumn; Cast throws on any other type.
	/// The primary key is always declared on [Id], so the definition needs a column with that name.
	/// </summary>
	public void CreateTable(ITableDefinition tableDefinition)
	{
		var migration = tableDefinition.InitialMigration();
		var stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(@$"CREATE TABLE [{tableDefinition.Schema}].[{tableDefinition.Name}](");
		foreach (var entity in migration.MigrationEntities.Cast<CreateColumn>())
		{
			string identity = entity.IsIdentifier ? " IDENTITY(1,1)" : "";
			string dbType = $"[{entity.DbType}]";
			// Size formatting: a precision gives (Size,Precision), e.g. 18 and 2 become
			// [decimal](18,2); a size of int.MaxValue gives (MAX); any other size gives (Size).
			if (entity.DbSize != null)
			{
				if (entity.DbSize.Value.Precision != null)
				{
					dbType += $"({entity.DbSize.Value.Size},{entity.DbSize.Value.Precision.Value})";
				}
				else if (entity.DbSize.Value.Size == int.MaxValue)
				{
					dbType += $"(MAX)";
				}
				else
				{
					dbType += $"({entity.DbSize.Value.Size})";
				}
			}
			// Combined with the literal "NULL" below, this yields either " NULL" or " NOT NULL".
			string nullable = entity.IsNullable ? " " : " NOT ";
			string defaultValue = entity.DefaultValue != null ? " DEFAULT(" + entity.DefaultValue + ")" : "";
			string isUnique = entity.IsUnique ? " UNIQUE" : string.Empty;
			string isFileStream = entity.IsFileStream ? " FILESTREAM" : string.Empty;
			string isRowGuidCol = entity.IsRowGuidCol ? " ROWGUIDCOL" : string.Empty;
			// A foreign key with no scheme of its own points into the table's schema.
			string foreignKey = entity.ForeignKey == null ? string.Empty : $" FOREIGN KEY REFERENCES [{entity.ForeignKey.Value.Scheme ?? tableDefinition.Schema}].[{entity.ForeignKey.Value.Table}]({entity.ForeignKey.Value.Column})";
			// Each column line ends with a comma, which the PRIMARY KEY constraint after the loop
			// makes valid.
			stringBuilder.AppendLine(@$"	[{entity.ColumnName}] {dbType}{identity}{isFileStream}{isRowGuidCol}{nullable}NULL{isUnique}{defaultValue}{foreignKey},");
		}

		stringBuilder.AppendLine(@$"CONSTRAINT[PK_{tableDefinition.Name}] PRIMARY KEY CLUSTERED");
		stringBuilder.AppendLine(@"(");
		stringBuilder.AppendLine(@"[Id] ASC");
		stringBuilder.AppendLine(@")WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY]");
		stringBuilder.AppendLine(@") ON[PRIMARY]");
		dapperRepository.ExecuteCommand(stringBuilder.ToString());
	}

	/// <summary>
	/// Each entity runs as its own command, so entities before an unknown type are already applied
	/// when the ArgumentException is thrown.
	/// </summary>
	public void MigrateTable(ITableDefinition tableDefinition, int version)
	{
		foreach (var entity in tableDefinition.MigrationForVersion(version).MigrationEntities)
		{
			switch (entity)
			{
				case CreateColumn createColumn:
					CreateColumn(createColumn);
					break;
				case AlterColumn alterColumn:
					AlterColumn(alterColumn);
					break;
				case DropColumn dropColumn:
					DropColumn(dropColumn);
					break;
				default:
					throw new ArgumentException("Invalid type");
			}
		}

		IMigrationEntity CreateColumn(CreateColumn entity)
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(@$"ALTER TABLE [{tableDefinition.Schema}].[{tableDefinition.Name}]");
			string identity = entity.IsIdentifier ? " IDENTITY(1,1)" : "";
			string dbType = $"[{entity.DbType}]";
			if (entity.DbSize != null)
			{
				if (entity.DbSize.Value.Precision != null)
				{
					dbType += $"({entity.DbSize.Value.Size},{entity.DbSize.Value.Precision.Value})";
				}
				else if (entity.DbSize.Value.Size == int.MaxValue)
				{
					dbType += $"(MAX)";
				}
				else
				{
					dbType += $"({entity.DbSize.Value.Size})";
				}
			}
			string nullable = entity.IsNullable ? " " : " NOT ";
			string defaultValue = entity.DefaultValue != null ? " DEFAULT(" + entity.DefaultValue + ")" : "";
			string isUnique = entity.IsUnique ? " UNIQUE" : string.Empty;
			string isFileStream = entity.IsFileStream ? " FILESTREAM" : string.Empty;
			string isRowGuidCol = entity.IsRowGuidCol ? " ROWGUIDCOL" : string.Empty;
			string foreignKey = entity.ForeignKey == null ? string.Empty : $" FOREIGN KEY REFERENCES [{entity.ForeignKey.Value.Scheme ?? tableDefinition.Schema}].[{entity.ForeignKey.Value.Table}]({entity.ForeignKey.Value.Column})";
			// The column clause has the same layout as in CreateTable, minus the trailing comma,
			// under a single ADD.
			stringBuilder.AppendLine($"{Environment.NewLine}ADD [{entity.ColumnName}] {dbType}{identity}{isFileStream}{isRowGuidCol}{nullable}NULL{isUnique}{defaultValue}{foreignKey}");
			dapperRepository.ExecuteCommand(stringBuilder.ToString());
			return entity;
		}

		IMigrationEntity AlterColumn(AlterColumn entity)
		{
			// The rename is skipped when a column with the new name already exists on a table of
			// that name, so rerunning the migration does not fail at this step. The check matches
			// the table by name only, not by schema.
			if (!string.IsNullOrEmpty(entity.ChangeName))
			{
				dapperRepository.ExecuteCommand($"IF NOT EXISTS (SELECT 1 FROM sys.tables t INNER JOIN sys.columns c ON c.object_id = t.object_id AND c.name = '{entity.ChangeName}' and t.name = '{tableDefinition.Name}'){Environment.NewLine}exec sp_rename @objname='{tableDefinition.Schema}.{tableDefinition.Name}.{entity.ColumnName}', @newname='{entity.ChangeName}', @objtype='COLUMN'");
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"ALTER TABLE [{tableDefinition.Schema}].[{tableDefinition.Name}]");
			// After a rename the ALTER COLUMN targets the new name.
			string column = entity.ChangeName ?? entity.ColumnName;
			string dbType = $"[{entity.DbType}]";
			string nullable = entity.IsNullable ? " " : " NOT ";
			if (entity.DbSize != null)
			{
				if (entity.DbSize.Value.Precision != null)
				{
					dbType += $"({entity.DbSize.Value.Size},{entity.DbSize.Value.Precision.Value})";
				}
				else if (entity.DbSize.Value.Size == int.MaxValue)
				{
					dbType += $"(MAX)";
				}
				else
				{
					dbType += $"({entity.DbSize.Value.Size})";
				}
			}
			// Only type, size and nullability are set; default, unique and foreign key settings
			// are not emitted here.
			stringBuilder.AppendLine($"{Environment.NewLine}ALTER COLUMN [{column}] {dbType}{nullable}NULL");
			dapperRepository.ExecuteCommand(stringBuilder.ToString());
			return entity;
		}

		IMigrationEntity DropColumn(DropColumn entity)
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"ALTER TABLE [{tableDefinition.Schema}].[{tableDefinition.Name}]");
			stringBuilder.AppendLine($"DROP COLUMN [{entity.ColumnName}]");
			dapperRepository.ExecuteCommand(stringBuilder.ToString());
			return entity;
		}
	}

	public void RenameTable(ITableDefinition tableDefinition, string oldName)
	{
		// The old name is schema-qualified, while the new name is given bare.
		dapperRepository.ExecuteCommand($"EXEC sp_rename '{tableDefinition.Schema}.{oldName}', '{tableDefinition.Name}';");
	}
}

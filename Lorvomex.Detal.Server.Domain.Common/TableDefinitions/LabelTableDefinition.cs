/*
 * Maps the Label entity, a named label type with Dpi, height, width and ZPL code, to pos.Labels
 * and declares two migrations for it. The constructor also describes IsDefault. The initial
 * migration does not create that column; the version 2 migration adds it. So the description
 * matches the table only after both migrations have run.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;
using System.Linq.Expressions;
using Lorvomex.Detal.Server.Shared.WellKnown;


namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Server side definition for Labels table in "pos" schema.
/// </summary>
internal class LabelTableDefinition : TableDefinition<Label>, ITableDefinition
{
    /// <inheritdoc/>
    public string Schema => "pos";

    /// <inheritdoc/>
    public string Name => "Labels";

    public LabelTableDefinition()
    {
        AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        AddDescription(s => s.Name, SqlDbType.NVarChar);
        AddDescription(s => s.TypeOfLabel, SqlDbType.Int);
        AddDescription(s => s.Dpi, SqlDbType.Int);
        AddDescription(s => s.Height, SqlDbType.Int);
        AddDescription(s => s.Width, SqlDbType.Int);
        AddDescription(s => s.CodeZPL, SqlDbType.NVarChar);
        AddDescription(s => s.IsDefault, SqlDbType.Bit);
    }

    /// <summary>
    /// Migration used to create database table.
    /// </summary>
    public class InitMigration : MigrationDefinition<Label>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateDefaultColumns("AppUsers", "UserId", "pos");
            CreateColumn(s => s.Name, SqlDbType.NVarChar).SetSize(100);
            CreateColumn(s => s.TypeOfLabel, SqlDbType.Int);
            CreateColumn(s => s.Dpi, SqlDbType.Int);
            CreateColumn(s => s.Height, SqlDbType.Int);
            CreateColumn(s => s.Width, SqlDbType.Int);
            // CodeZPL uses SetSizeMax, so its length is not held to a fixed size like the 100
            // given to Name.
            CreateColumn(s => s.CodeZPL, SqlDbType.NVarChar).SetSizeMax();
        }
    }

    /// <summary>
    /// Migration used to update database table.
    /// </summary>
    public class AddIsDefaultMigration : MigrationDefinition<Label>, IMigrationDefinition
    {
        /// <summary>
        /// Version 2 adds IsDefault to a Labels table that InitMigration has already created.
        /// </summary>
        public AddIsDefaultMigration()
        {
            SetVersion(2);
             // The default "0" gives IsDefault the bit value false when an insert leaves it out.
             CreateColumn(s => s.IsDefault, SqlDbType.Bit).SetDefaultValue("0"); 
        }
    }
}

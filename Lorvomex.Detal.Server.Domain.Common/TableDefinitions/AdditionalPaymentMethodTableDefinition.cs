/*
 * Describes the pos.AdditionalPaymentMethods table for AdditionalPaymentMethod entities. The
 * constructor maps Name and IsAvailable onto SQL types after the default columns, and
 * InitMigration creates the table with them.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions
{
	public class AdditionalPaymentMethodTableDefinition : TableDefinition<AdditionalPaymentMethod>, ITableDefinition
	{
		public AdditionalPaymentMethodTableDefinition()
			: base()
		{
            AddDefaultDescriptions();
            AddDescription(s => s.Name, SqlDbType.NVarChar);
            AddDescription(s => s.IsAvailable, SqlDbType.Bit);
		}

		public string Schema => "pos";
		public string Name => "AdditionalPaymentMethods";

		public class InitMigration : MigrationDefinition<AdditionalPaymentMethod>, IMigrationDefinition
		{
			public InitMigration()
				: base()
			{
				AsInitial();
				CreateDefaultColumns("AppUsers", "UserId", "pos");
                // Name is required and limited to 250 characters; IsAvailable defaults to 0 when
                // no value is given.
                CreateColumn(s => s.Name, SqlDbType.NVarChar).SetSize(250).SetNotNullable();
				CreateColumn(s => s.IsAvailable, SqlDbType.Bit).SetDefaultValue("0");
			}
		}
	}
}

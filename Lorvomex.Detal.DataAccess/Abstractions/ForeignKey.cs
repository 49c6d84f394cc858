/*
 * Immutable reference to a table column with an optional scheme; default(ForeignKey) has null
 * Table and Column despite their non-nullable types.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions
{
    public struct ForeignKey
    {
        public ForeignKey(string tableName, string columnName, string? schemeName = null)
        {
            Table = tableName;
            Column = columnName;
            Scheme = schemeName;
        }

        public string Table { get; }
        public string Column { get; }
        public string? Scheme { get; }
    }
}

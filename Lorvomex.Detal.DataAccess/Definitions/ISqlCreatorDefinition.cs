/*
 * Declares a creator that holds per-version actions, runs them in or out of scope, and is bound to
 * a table through ForTable.
 */
namespace Lorvomex.Detal.DataAccess.Definitions
{
    public interface ISqlCreatorDefinition
    {
        IReadOnlyCollection<int> DbVersions { get; }
        void RunInScope(int version);
        void RunOutOfScope(int version);
        ISqlCreatorDefinition ForTable(ITableDefinition table);
    }
}

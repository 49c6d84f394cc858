/*
 * Describes an installable SQL module: its Guid, description, target database version and SQL
 * files namespace, plus its creators, its tables, and the actions registered to run before or
 * after a given version, keyed by version number.
 */
using System.Collections.Concurrent;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public interface ISqlModuleDefinition
    {
        public string SqlFilesNamespace { get; }
        public Guid ModuleGuid { get; }
        public string ModuleDescription { get; }
        public int DbVersion { get; }
        IReadOnlyList<ISqlCreatorDefinition> Creators { get; }
        IReadOnlyList<ITableDefinition> Tables { get; }
        ConcurrentDictionary<int, List<Action>> ActionsBeforeVersion { get; }
        ConcurrentDictionary<int, List<Action>> ActionsAfterVersion { get; }
        void AddBeforeVersion(int version, Action action);
        void AddAfterVersion(int version, Action action);
    }
}

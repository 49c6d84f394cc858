/*
 * Runs versioned schema steps against a LiteDB file, using the file's UserVersion as the stored
 * version. A subclass sets currentVersion and registers actions per version before Initialize is
 * called. Initialize then walks every version above the stored one up to currentVersion. For each
 * version it runs that version's before-actions, records the version, then runs its for-actions.
 */
using LiteDB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.DAL.Services;

public abstract class LiteDBContextBase
{
    public abstract LiteDatabase GetDB();
    protected int currentVersion { get; set; }

    /// <summary>
    /// Each version maps to a list of actions. Actions registered under the same version run in the
    /// order they were added.
    /// </summary>
    readonly ConcurrentDictionary<int, List<Action<LiteDatabase>>> actionsForVersion = new();
    readonly ConcurrentDictionary<int, List<Action<LiteDatabase>>> actionsBeforeVersion = new();

    protected void AddBeforeVersion(int version, Action<LiteDatabase> action)
    {
        // The first registration for a version creates its list, and later registrations append to
        // it.
        actionsBeforeVersion.AddOrUpdate(version, (_version) => new List<Action<LiteDatabase>>() { action }, (_version, actions) =>
        {
            actions.Add(action); return actions;
        });
    }

    protected void AddForVersion(int version, Action<LiteDatabase> action)
    {
        actionsForVersion.AddOrUpdate(version, (_version) => new List<Action<LiteDatabase>>() { action }, (_version, actions) =>
        {
            actions.Add(action); return actions;
        });
    }

    public void Initialize()
    {
        var db = GetDB();
        var userVersion = db.UserVersion;

        // A file already at or above currentVersion runs nothing. A new file has UserVersion 0, so
        // it runs every registered step.
        if (currentVersion > userVersion)
        {
            migrateDB(db, userVersion, currentVersion);
        }

    }

    private void migrateDB(LiteDatabase db, int fromVersion, int toVersion)
    {
        // Example: stored version 0 and currentVersion 1 give a single pass with i = 1, which runs
        // LiteDbContext's InstallVersion_1 after UserVersion is set to 1.
        for (int i = fromVersion + 1; i <= toVersion; i++)
        {
            if (actionsBeforeVersion.TryGetValue(i, out var actions))
            {
                foreach (var action in actions)
                {
                    action.Invoke(db);
                }
            }

            // The version is written before the for-actions run. If one of them throws, the file
            // still reads as version i, and that step will not run again.
            db.UserVersion = i;

            if (actionsForVersion.TryGetValue(i, out var actionsForSelectedVersion))
            {
                foreach (var action in actionsForSelectedVersion)
                {
                    action.Invoke(db);
                }
            }
        }
    }
}

/*
 * Updates an existing vault database's schema in place with NHibernate's SchemaUpdate, and reports
 * success or the error messages as a Result instead of throwing.
 */
using NHibernate.Tool.hbm2ddl;

namespace BusinessLogic;

public static class VaultMigrator
{
    public sealed record Result(bool Success, string Error);

    /// <summary>
    /// Brings an existing vault's schema up to date: missing tables and columns are created.
    /// </summary>
    public static Result EnsureUpToDate(string path, Action<string> progress, Action<string> phase)
    {
        progress($"Bringing vault {path} up to date");
        try
        {
            var update = new SchemaUpdate(ConnectionHelper.BuildConfiguration(path));
            // The first argument keeps the DDL script from being echoed to the console, and the
            // second runs it against the database.
            update.Execute(false, true);
            // SchemaUpdate can collect errors in Exceptions instead of throwing, so both paths
            // have to be checked.
            if (update.Exceptions.Count > 0)
                return new Result(false, string.Join("; ", update.Exceptions.Select(e => e.Message)));
        }
        catch (Exception ex)
        {
            return new Result(false, ex.Message);
        }
        progress("Vault is up to date");
        return new Result(true, null);
    }
}

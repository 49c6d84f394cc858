/*
 * Names the kinds of database object: tables, views, indexes, procedures and triggers.
 */
namespace Lorvomex.Detal.DataAccess.Services
{
    public enum SqlObject
    {
        Tables,
        Views,
        Indexes,
        Procedures,
        Triggers
    }
}

/*
 * FetchAll loads every document of T's default collection into a list with one query.
 */
using LiteDB;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.DAL.Services;

public static class LiteRepositoryExt
{
    public static List<T> FetchAll<T>(this ILiteRepository repository)
    {        
        return repository.Query<T>().ToList();
    }
}

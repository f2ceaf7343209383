/*
 * Adds list and single-item shortcuts to LiteDB collections for BaseModel. The GetList forms run
 * the query at once and copy all results into a List, while First returns FindOne's result,
 * default when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using LiteDB;

namespace ObreFen.Data
{
    public static class LiteDbExiension
    {
        public static List<T> GetList<T>(this ILiteCollection<T> input)
        {
            // Loads the entire collection into memory.
            return input.FindAll().ToList();
        }

        public static List<T> GetList<T>(this ILiteCollection<T> input, BsonExpression predicate)
        {
            return input.Find(predicate).ToList();
        }

        public static List<T> GetList<T>(this ILiteCollection<T> input, Expression<Func<T, bool>> predicate)
        {
            return input.Find(predicate).ToList();
        }

        public static T First<T>(this ILiteCollection<T> collection, BsonExpression predicate)
        {
            return collection.FindOne(predicate);
        }

        public static T First<T>(this ILiteCollection<T> collection, Expression<Func<T, bool>> predicate)
        {
            return collection.FindOne(predicate);
        }
    }
}

/*
 * Gives callers a table object over one entity type. Each member passes its arguments unchanged to
 * the static BaseModel<T> member of the same name and returns that member's result, so the table
 * keeps no state and any two tables of the same T behave alike.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LiteDB;

namespace ObreFen.Data.Database.LiteDb
{
    /// <summary>
    /// One table of DbManager: forwards to the static BaseModel&lt;T&gt; members, so all three ways of access share one database.
    /// </summary>
    public class LiteDbTable<T> where T : IBaseDataModel
    {
        /// <summary>
        /// Read from BaseModel&lt;T&gt; on every access, so it reflects the latest change recorded
        /// there.
        /// </summary>
        public DateTime LastChangesTime => BaseModel<T>.LastChangesTime;

        public T GetById(int id) => BaseModel<T>.GetById(id);
        public List<T> GetList() => BaseModel<T>.GetList();
        public List<T> GetList(BsonExpression predicate) => BaseModel<T>.GetList(predicate);
        public List<T> GetList(Expression<Func<T, bool>> predicate) => BaseModel<T>.GetList(predicate);
        public T First(Expression<Func<T, bool>> predicate) => BaseModel<T>.First(predicate);
        /// <summary>
        /// Returns the LiteDB collection itself, so the caller goes on with LiteDB's own query API
        /// rather than through this table.
        /// </summary>
        public ILiteCollection<T> Include<K>(Expression<Func<T, K>> keySelector) => BaseModel<T>.Include(keySelector);
        public int Count() => BaseModel<T>.Count();
        public bool Any(Expression<Func<T, bool>> predicate) => BaseModel<T>.Any(predicate);
        public K Min<K>(Expression<Func<T, K>> keySelector) => BaseModel<T>.Min(keySelector);
        public K Max<K>(Expression<Func<T, K>> keySelector) => BaseModel<T>.Max(keySelector);
        public bool Insert(T item) => BaseModel<T>.Insert(item);
        public bool Update(T item) => BaseModel<T>.Update(item);
        public bool Delete(int id) => BaseModel<T>.Delete(id);
        public bool DeleteAll() => BaseModel<T>.DeleteAll();
        public void ShrinkDatabase() => BaseModel<T>.ShrinkDatabase();
    }
}

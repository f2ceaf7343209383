/*
 * Gives each stored entity type a set of static LiteDB helpers keyed on the concrete type T, so a
 * class declared as X : BaseModel<X> reads and writes the collection named after X. Every call
 * reaches the one database owned by the DbManager singleton. The write helpers stamp timestamps
 * and run inside a transaction that they commit only if they opened it. They record
 * LastChangesTime on success and report failure as false instead of throwing. The instance Insert
 * and Update route the object to the static versions.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LiteDB;
using System.Linq;
using LiteDB.Engine;

namespace ObreFen.Data
{
    public abstract class BaseModel<T> : IBaseDataModel
        where  T : IBaseDataModel
    {
        /// <summary>
        /// Resolved on each access, so every helper uses whatever database the singleton currently
        /// holds.
        /// </summary>
        protected static LiteDatabase _database => DbManager.Instance.Database;

        public int Id { get; set; }
        public DateTime CreateDatetime { get; set; }
        public DateTime UpdateDatetime { get; set; }

        /// <summary>
        /// Static in a generic class, so each closed type such as BaseModel&lt;TestModel&gt; keeps
        /// its own value; it is set in local time after each successful write and keeps its default
        /// until then.
        /// </summary>
        public static DateTime LastChangesTime
        {
            get;
            private set;
        }

        public static void ShrinkDatabase()
        {
            _database.Rebuild();
        }

        public static ILiteCollection<T> GetCollection()
        {
            // The collection name is the simple type name, e.g. TestModel documents live in the
            // collection "TestModel".
            return _database.GetCollection<T>(typeof(T).Name);
        }

        public static List<T> GetList()
        {
            return GetCollection().GetList();
        }

        public static List<T> GetList(BsonExpression predicate)
        {
            return GetCollection().GetList(predicate);
        }

        public static List<T> GetList(Expression<Func<T, bool>> predicate)
        {
            return GetCollection().GetList(predicate);
        }

        public static ILiteCollection<T> Include<K>(Expression<Func<T, K>> keySelector)
        {
            return GetCollection().Include(keySelector);
        }

        public static ILiteCollection<T> Include(BsonExpression expression)
        {
            return GetCollection().Include(expression);
        }

        public static int Count()
        {
            return GetCollection().Count();
        }

        public static int Count(Expression<Func<T, bool>> predicate)
        {
            return GetCollection().Count(predicate);
        }

        public static bool Any(Expression<Func<T, bool>> predicate)
        {
            // Counts every match rather than stopping at the first; true when at least one
            // document satisfies the predicate.
            return GetCollection().Count(predicate) > 0;
        }

        public static T First(Expression<Func<T, bool>> predicate)
        {
            // FindOne yields default, i.e. null for reference types, when nothing matches.
            return GetCollection().FindOne(predicate);
        }

        public static T First(BsonExpression predicate)
        {
            return GetCollection().FindOne(predicate);
        }

        public static K Min<K>(Expression<Func<T, K>> keySelector)
        {
            // An empty collection returns default(K), e.g. 0 for an int key, without asking LiteDB
            // for the minimum; this costs one extra count query per call.
            if (GetCollection().Count() == 0)
            {
                return default(K);
            }

            return GetCollection().Min(keySelector);
        }

        public static K Max<K>(Expression<Func<T, K>> keySelector)
        {
            // Same empty-collection rule as Min: default(K) when there are no documents.
            if (GetCollection().Count() == 0)
            {
                return default(K);
            }

            return GetCollection().Max(keySelector);
        }

        public static T GetById(int id)
        {
            return GetCollection().FindById(id);
        }

        public static bool Insert(T item)
        {
            try
            {
                // LiteDB's BeginTrans returns false when a transaction is already open on this
                // thread, as inside MigrationBase.Apply; the insert then joins that transaction
                // and the commit is left to its owner.
                bool transactionOpened = _database.BeginTrans();

                // Timestamps are overwritten in UTC, so values set by the caller are not kept.
                item.UpdateDatetime = DateTime.UtcNow;
                item.CreateDatetime = DateTime.UtcNow;
                GetCollection().Insert(item);

                if (transactionOpened)
                {
                    _database.Commit();
                }

                LastChangesTime = DateTime.Now;

                return true;
            }
            catch
            {
                // Any failure rolls back and is reported only as false; the exception itself is
                // not passed on.
                _database.Rollback();
                return false;
            }
        }

        public static bool Insert(IEnumerable<T> items)
        {
            try
            {
                bool transactionOpened = _database.BeginTrans();

                // All items are stamped before the single bulk insert, so the whole batch shares
                // one transaction and one commit.
                foreach (var item in items)
                {
                    item.UpdateDatetime = DateTime.UtcNow;
                    item.CreateDatetime = DateTime.UtcNow;
                }
                GetCollection().Insert(items);

                if (transactionOpened)
                {
                    _database.Commit();
                }

                LastChangesTime = DateTime.Now;

                return true;
            }
            catch (Exception)
            {
                _database.Rollback();
                return false;
            }
        }

        public static bool Update(T item)
        {
            try
            {
                bool transactionOpened = _database.BeginTrans();

                // Only UpdateDatetime is refreshed; the item keeps whatever CreateDatetime it
                // carries.
                item.UpdateDatetime = DateTime.UtcNow;
                GetCollection().Update(item);

                if (transactionOpened)
                {
                    _database.Commit();
                }

                // Runs only after a successful write; the base version does nothing.
                item.ResetReferencedProperties();

                LastChangesTime = DateTime.Now;

                return true;
            }
            catch
            {
                _database.Rollback();
                return false;
            }
        }

        public static bool Delete(int id)
        {
            try
            {
                bool transactionOpened = _database.BeginTrans();

                // The collection's Delete result is ignored, so an id that does not exist still
                // gives true unless an exception occurs.
                GetCollection().Delete(id);

                if (transactionOpened)
                {
                    _database.Commit();
                }

                LastChangesTime = DateTime.Now;

                return true;
            }
            catch
            {
                _database.Rollback();
                return false;
            }
        }

        public static bool DeleteAll()
        {
            try
            {
                bool transactionOpened = _database.BeginTrans();

                var collection = GetCollection();

                // Builds x => (object)x != null, which every stored document satisfies, so
                // DeleteMany removes the whole collection within the transaction.
                var arg = Expression.Parameter(typeof(T), "x");

                var pred = Expression.Lambda<Func<T, bool>>(Expression.NotEqual(Expression.Convert(arg, typeof(Object)),
                    Expression.Constant(null, typeof(Object))), arg);

                collection.DeleteMany(pred);


                if (transactionOpened)
                {
                    _database.Commit();
                }

                LastChangesTime = DateTime.Now;

                return true;
            }
            catch
            {
                _database.Rollback();
                return false;
            }
        }

        public bool Insert()
        {
            // The cast through object works only when this object is a T, as with TestModel :
            // BaseModel<TestModel>; otherwise InvalidCastException is thrown before the static
            // Insert runs, so it is not turned into false.
            return Insert((T)(object)this);
        }

        public bool Update()
        {
            return Update((T)(object)this);
        }

        public virtual void ResetReferencedProperties()
        {
        }
    }
}

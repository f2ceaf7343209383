/*
 * Times basic LiteDB operations on the TestModel collection and writes the results to the server
 * log. Run first clears the collection, then runs four timed steps in a fixed order. It inserts
 * 1000 random items one call at a time, deletes every stored item one at a time, inserts 1000 new
 * items in one bulk call and updates every stored item one at a time. The order matters: the
 * delete step removes what the first insert added, and the update step works on the bulk-inserted
 * items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ObreFen.Common;

namespace ObreFen.Data
{
    public class LiteDbPerformanceTest
    {
        public static void Run()
        {
            try
            {
                // Clears items left from earlier runs so each step starts from a known collection.
                BaseModel<TestModel>.GetList().ForEach(i => BaseModel<TestModel>.Delete(i.Id));

                const int items = 1000;

                LogManager.ServerLog.Info("--------------------------------------------------------------->>");
                LogManager.ServerLog.Info("LiteDb Performance Test on " + items.ToString("N0") + " items");
                LogManager.ServerLog.Info("--------------------------------------------------------------->>");

                LogManager.ServerLog.Info(OneByOneInsertTest(items));
                LogManager.ServerLog.Info(OneByOneDeleteTest(items));
                LogManager.ServerLog.Info(BulkInsertTest(items));
                LogManager.ServerLog.Info(OneByOneUpdateTest());

                LogManager.ServerLog.Info("--------------------------------------------------------------->>");
            }
            catch (Exception ex)
            {
                // Individual BaseModel writes report failure as false and go unnoticed here; only
                // exceptions from other calls, such as reading the list, end the run with this
                // message.
                LogManager.ServerLog.Info("LiteDb Performance Test failed: " + ex);
            }

        }

        private static string OneByOneInsertTest(int count)
        {
            var items = GetItems(count);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var item in items)
            {
                // With no transaction already open, each call opens and commits its own, so this
                // measures 1000 separate commits.
                BaseModel<TestModel>.Insert(item);
            }
            sw.Stop();

            return $"{nameof(OneByOneInsertTest)} => Items: {count}, Elapsed: {sw.Elapsed}";
        }

        private static string BulkInsertTest(int count)
        {
            var items = GetItems(count);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The whole batch shares one transaction and one commit, for comparison with the loop
            // above.
            BaseModel<TestModel>.Insert(items);
            sw.Stop();

            return $"{nameof(BulkInsertTest)} =>     Items: {count}, Elapsed: {sw.Elapsed}";
        }

        private static string OneByOneUpdateTest()
        {
            var allItems = BaseModel<TestModel>.GetList();

            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var item in allItems)
            {
                // Fresh random values make each Update rewrite every data field.
                item.RandomizeProperties();
                BaseModel<TestModel>.Update(item);
            }
            sw.Stop();

            // Reports how many items were read, i.e. the 1000 from the bulk insert when the
            // earlier steps succeeded.
            return $"{nameof(OneByOneUpdateTest)} => Items: {allItems.Count}, Elapsed: {sw.Elapsed}";
        }

        private static string OneByOneDeleteTest(int count)
        {
            var items = BaseModel<TestModel>.GetList();

            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var item in items)
            {
                BaseModel<TestModel>.Delete(item.Id);
            }
            sw.Stop();

            return $"{nameof(OneByOneDeleteTest)} => Items: {count}, Elapsed: {sw.Elapsed}";

        }

        private static List<TestModel> GetItems(int count)
        {
            List<TestModel> result = new List<TestModel>();

            for (int i = 0; i < count; i++)
            {
                result.Add(TestModel.GetRandom());
            }

            return result;
        }
    }
}

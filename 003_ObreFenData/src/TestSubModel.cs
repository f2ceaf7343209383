/*
 * Nested value object for TestModel, filled by GetRandom from its own static generator seeded with
 * the current millisecond.
 */
using System;

namespace ObreFen.Data
{
    public class TestSubModel
    {
        public int IntProperty { get; set; }
        public string StringProperty { get; set; }
        public DateTime DatetimeProperty { get; set; }

        static Random _rand = new Random(DateTime.Now.Millisecond);

        public static TestSubModel GetRandom()
        {
            // The random int is used as ticks; Int32.MaxValue ticks is about 214.7 seconds, so
            // every date falls within the first four minutes of 1 January of year 1.
            return new TestSubModel()
            {
                IntProperty = GetRandomInt(),
                StringProperty = $"random string #{GetRandomInt()}",
                DatetimeProperty = new DateTime(GetRandomInt())
            };
        }

        private static int GetRandomInt()
        {
            return _rand.Next(Int32.MaxValue);
        }
    }
}

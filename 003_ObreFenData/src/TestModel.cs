/*
 * Defines a test entity stored through BaseModel<TestModel>, with one property for each common
 * scalar type plus a nested TestSubModel, so a round trip exercises how LiteDB stores each.
 * GetRandom builds a random instance, and RandomizeProperties refills an existing object, which
 * the performance test does before each update. All values come from one static generator.
 */
using System;

namespace ObreFen.Data
{
    public class TestModel : BaseModel<TestModel>
    {
        public TestModel()
        {
            
        }
        public TestModel(bool booleanProperty, byte byteProperty, int intProperty, long longProperty,
            short shortProperty, float floatProperty, double doubleProperty, decimal decimalProperty,
            DateTime datetimeProperty,
            char charProperty, string stringProperty, TestSubModel testSubModelProperty)
        {
            BooleanProperty = booleanProperty;
            ByteProperty = byteProperty;
            IntProperty = intProperty;
            LongProperty = longProperty;
            ShortProperty = shortProperty;
            FloatProperty = floatProperty;
            DoubleProperty = doubleProperty;
            DecimalProperty = decimalProperty;
            DatetimeProperty = datetimeProperty;
            CharProperty = charProperty;
            StringProperty = stringProperty;
            TestSubModelProperty = testSubModelProperty;
        }
        public bool BooleanProperty { get; set; }
        public byte ByteProperty { get; set; }
        public int IntProperty { get; set; }
        public long LongProperty { get; set; }
        public short ShortProperty { get; set; }
        public float FloatProperty { get; set; }
        public double DoubleProperty { get; set; }
        public decimal DecimalProperty { get; set; }
        public DateTime DatetimeProperty { get; set; }
        public char CharProperty { get; set; }
        public string StringProperty { get; set; }
        public TestSubModel TestSubModelProperty { get; set; }

        /// <summary>
        /// Shared by all instances; seeded with DateTime.Now.Millisecond, which lies between 0 and
        /// 999.
        /// </summary>
        static Random _rand = new Random(DateTime.Now.Millisecond);

        public static TestModel GetRandom()
        {
            var result = new TestModel();
            result.RandomizeProperties();
            return result;
        }

        public void RandomizeProperties()
        {
            BooleanProperty = _rand.Next(0, 2) == 1;
            // Next(max) excludes max, so ByteProperty stays below 255, ShortProperty below 32767
            // and CharProperty below U+FFFF.
            ByteProperty = (byte)_rand.Next(Byte.MaxValue);
            IntProperty = _rand.Next(Int32.MaxValue);
            LongProperty = GetRandomLong();
            ShortProperty = (short)_rand.Next(Int16.MaxValue);
            FloatProperty = (float)_rand.NextDouble();
            DoubleProperty = _rand.NextDouble();
            DecimalProperty = (decimal)_rand.NextDouble();
            CharProperty = (char)_rand.Next(Char.MaxValue);
            StringProperty = $"random string #{_rand.Next(Int32.MaxValue)}";
            // The offset spans roughly plus or minus 24.8 days, since Int32.MaxValue milliseconds
            // is about 2,147,484 seconds.
            DatetimeProperty = DateTime.Now.AddMilliseconds((double)_rand.Next(-Int32.MaxValue, Int32.MaxValue));
            TestSubModelProperty = TestSubModel.GetRandom();
        }

        private static T GetMaxValue<T>() where T:struct
        {
            // Reads the public static MaxValue field by reflection, e.g. 255 for byte; a type
            // without that field throws NotSupportedException.
            var field = typeof(T).GetField("MaxValue",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

            if (field == null)
            {
                throw new NotSupportedException(typeof(T).Name);
            }
            else
            {
                return (T) field.GetValue(null);
            }
        }

        private static long GetRandomLong()
        {
            long min = 0, max = long.MaxValue;
            byte[] buf = new byte[8];
            _rand.NextBytes(buf);
            // Random bytes give any long; the remainder by long.MaxValue lies strictly between
            // -long.MaxValue and long.MaxValue, and Math.Abs makes it non-negative, giving a
            // result in [0, long.MaxValue). For example, long.MinValue % long.MaxValue is -1,
            // which becomes 1.
            return (Math.Abs(BitConverter.ToInt64(buf, 0) % (max - min)) + min);
        }
        
    }
}

/*
 * Holds one category as an id and a name for the mock data.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
   public class MockCategoryModel : ICategoryDataContract
   {
        public MockCategoryModel(int id, string name)
        {
            Id = id;
            CategoryName = name;
        }

        public int Id { get; set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// Yields "id. name", so the second category shows as "2. 10-13".
        /// </summary>
        public override string ToString()
        {
            return $"{Id}. {CategoryName}";
        }
    }
}

/*
 * A stored category row: a name behind the category contract.
 */
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class CategoryData : BaseModel<CategoryData>, ICategoryDataContract
    {
        public string CategoryName { get; set; }
    }
}

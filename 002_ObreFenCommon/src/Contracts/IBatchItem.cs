/*
 * Any implementer need only expose a read-only Name string property.
 */
namespace ObreFen.Common
{
    public interface IBatchItem
    {
        string Name { get; }
    }
}

/*
 * Any implementer need only expose a read-only Name string property.
 */
namespace ObreFen.WPF
{
    public interface IBatchItem
    {
        string Name { get; }
    }
}

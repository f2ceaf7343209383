/*
 * The read-only shape of a stored parameter: its id, code, raw value and flags.
 */
namespace ObreFen.Data.Database.Enities
{
    public interface IBaseScenarioParameter
    {
        int Id { get; }
        uint Code { get; }
        byte[] Value { get; }
        bool HasSign { get; }
        bool IsArray { get; }
    }
}

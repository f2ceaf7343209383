namespace ObreFen.Data.Database.Enities.Base
{
    /// <summary>
    /// A stored parameter value of a scenario, a player role or a weapon.
    /// </summary>
    public abstract class ParameterDataBase<T> : BaseModel<T>, IBaseScenarioParameter
        where T : ParameterDataBase<T>, new()
    {
        public uint Code { get; set; }
        public byte[] Value { get; set; }
        public bool HasSign { get; set; }
        public bool IsArray { get; set; }

        protected T CopyValue()
        {
            return new T { Code = Code, Value = Value, HasSign = HasSign, IsArray = IsArray };
        }
    }
}

/*
 * Builds a datagram's data from named, typed values. Add appends values in order and returns the
 * collection for chaining; the indexer, Set and Remove find values by name. ToBytes turns each
 * value into bytes through the shared converter storage, takes byte arrays as they are, and joins
 * the results.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Common.Extensions;

namespace ObreFen.Server
{
    /// <summary>
    /// Named values of a datagram's data, kept in the order added; ToBytes joins the values only.
    /// </summary>
    public class CommunicationDataParameters
    {
        private readonly List<CommunicationDataParameter> _parameters = new List<CommunicationDataParameter>();

        /// <summary>
        /// Returns the first value with that name, or null when none has it; Add does not check for
        /// duplicate names.
        /// </summary>
        public CommunicationDataParameter this[string name] => _parameters.FirstOrDefault(x => x.Name == name);

        public CommunicationDataParameters Add<T>(string name, T value)
        {
            _parameters.Add(new CommunicationDataParameter<T>(name, value));
            return this;
        }

        public CommunicationDataParameters Add(IEnumerable<CommunicationDataParameter> parameters)
        {
            _parameters.AddRange(parameters);
            return this;
        }

        /// <summary>
        /// The name must already exist, because the indexer yields null for a missing name; the
        /// value is cast to the stored parameter's type.
        /// </summary>
        public void Set<T>(string name, T value) => this[name].Set(value);

        /// <summary>
        /// Removes every value with that name, duplicates included.
        /// </summary>
        public void Remove(string name) => _parameters.RemoveAll(x => x.Name == name);

        /// <summary>
        /// Returns a copy, so callers can't change this collection through it.
        /// </summary>
        public IEnumerable<CommunicationDataParameter> GetParameters() => _parameters.ToList();

        public byte[] ToBytes() => DeviceExtension.ConcatArrays(_parameters.Select(x => x.ToBytes()).ToArray());
    }

    public abstract class CommunicationDataParameter
    {
        protected CommunicationDataParameter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract byte[] ToBytes();

        public abstract void Set(object value);
    }

    public class CommunicationDataParameter<T> : CommunicationDataParameter
    {
        public CommunicationDataParameter(string name, T value) : base(name)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override byte[] ToBytes() => Value is byte[] bytes ? bytes : ValueConvertersStorage.Instance.GetConverterToBytes<T>()(Value);

        public override void Set(object value) => Value = (T)value;
    }
}

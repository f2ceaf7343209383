/*
 * Describes a protocol parameter whose definition comes from a database row rather than from code.
 * The constructor copies the row's code, size and flags into the base description. The explicit
 * interface block hands those base values to IParameterTypeDescription callers. The string forms
 * build on the base type and on the enum name derived from Id, and DbId keeps the row id for
 * comparisons.
 */
using System;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using ParametersIdentity = ObreFen.Common.ParametersIdentity;

namespace ObreFen.Data
{
    public class DbParameterTypeDescription : ParameterTypeDescriptionBase, IParameterTypeDescription
    {
        public static int ParameterTypeDescriptionByteLength = 5;

        /// <summary>
        /// Id is reinterpreted as a Parameters value, so Name prints the member name when Id is
        /// declared in the enum and the plain number otherwise; IsDefined tells the two cases
        /// apart.
        /// </summary>
        public ParametersIdentity.Parameters Identity => (ParametersIdentity.Parameters)Id;

        public string Name => Identity.ToString();

        /// <summary>
        /// Returns the shared static value, not the ByteLength read from the row.
        /// </summary>
        public int OriginalLengthInBytes => ParameterTypeDescriptionByteLength;

        public int DbId { get; }
        public bool IsDefined => Enum.IsDefined(typeof(ParametersIdentity.Parameters), Id);

        #region c-tors
        public DbParameterTypeDescription(IBaseScenarioParameter dbParametrer)            
        {
            Id = dbParametrer.Code;
            // The size is taken from the length of the stored Value; every description built here
            // is writable and tagged with the latest protocol version.
            ByteLength = dbParametrer.Value.Length;
            HasSign = dbParametrer.HasSign;
            IsWritable = true;
            IsArray = dbParametrer.IsArray;
            Version = ProtocolVersion.LastVersion;
            DbId = dbParametrer.Id;
        }
        #endregion

        public override string ToShortString()
        {
            return $"{Name}({GetParameterType().Name})";
        }
        public string ToFullString()
        {
            return $"{Name}({GetParameterType().Name}, {(IsWritable ? "rw" : "r")}): length {ByteLength}, has-sign {HasSign}, is-array {IsArray}";
        }

        public string ToExtendedFullString()
        {
            // The bytes of Id are reversed so that on a little-endian machine the most significant
            // byte prints first, ahead of the full description.
            return $"{BitConverter.GetBytes(Id).Reverse().ToArray().ToHexString(" ")} {ToFullString()}";
        }

        protected override bool EqualsSpecific(IParameterTypeDescription obj)
        {
            return (obj as DbParameterTypeDescription == null) || DbId == (obj as DbParameterTypeDescription).DbId;
        }

        #region IParametrTypeDescrioption
        ProtocolVersion IParameterTypeDescription.Version => Version;
        uint IParameterTypeDescription.Id => Id;
        int IParameterTypeDescription.ByteLength => ByteLength;
        bool IParameterTypeDescription.HasSign => HasSign;
        bool IParameterTypeDescription.IsWritable => IsWritable;
        bool IParameterTypeDescription.IsArray => IsArray;
        Type IParameterTypeDescription.GetParameterType()
        {
            return GetParameterType();
        }
        Type IParameterTypeDescription.GetParameterElementType()
        {
            return GetParameterElementType();
        }
        #endregion
    }
}

/*
 * A parameter view model that exists only on the client: it holds a value of type V that is never
 * read from or written to a device. The constructor stores the value as both the current and the
 * initial value, and attaches a type description built from the Parameters identity. Setting a
 * value only updates the stored field, and the model never reports changes. When its editor
 * parameters are a combo-box editor, the list of choices comes from that editor and is reloaded
 * when the localization changes.
 */
using System;
using System.Collections.Generic;
using ObreFen.Common;
using static ObreFen.Common.ParametersIdentity;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    /// <summary>
    /// Параметр, который существует только на клиенте
    /// </summary>
    public class VirtualParameterViewModel<V> : ParameterViewModelBase<V, V>
    {
        /// <summary>
        /// A minimal description built from the identity. Name comes from the Parameters enum, so
        /// an undefined Id shows as its number, and both type queries throw NotSupportedException.
        /// </summary>
        private class VirtualParameterTypeDescription : IParameterTypeDescription
        {
            #region Интерфейс IParameterTypeDescription

            public ProtocolVersion Version { get; set; }
            public uint Id { get; set; }
            public int ByteLength { get; set; }
            public bool HasSign { get; set; }
            public bool IsWritable { get; set; }
            public bool IsArray { get; set; }

            public Parameters Identity { get { return (Parameters) Id; } }
            public string Name { get { return Identity.ToString(); } }
            public bool IsDefined { get { return Enum.IsDefined(typeof (Parameters), Id); } }
            public int OriginalLengthInBytes { get { return 0; } }

            public Type GetParameterElementType()
            {
                throw new NotSupportedException();
            }

            public Type GetParameterType()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Every string form falls back to the short name.
            /// </summary>
            public string ToExtendedFullString()
            {
                return ToShortString();
            }

            public string ToFullString()
            {
                return ToShortString();
            }

            public string ToShortString()
            {
                return Name ?? "";
            }

            public bool IsCompound(uint currentFirmwareVersion)
            {
                return false;
            }


            #endregion
        }

        /// <summary>
        /// GetValueFromSource always yields this constructor value, whatever has been set since.
        /// </summary>
        private readonly V _initialValue;

        /// <summary>
        /// Holds the choices for combo-box editors. It stays null for other editors, and the
        /// as-cast also leaves it null when the editor returns a different array type.
        /// </summary>
        private KeyValuePair<object, string>[] _range;

        /// <summary>
        /// Sets the inherited value fields directly and marks the parameter initialized; the
        /// description marks it as not writable and not an array.
        /// </summary>
        public VirtualParameterViewModel(ProtocolVersion version, Parameters identity, IEditorParameters editorParameters, V value) : base(editorParameters)
        {
            _value = value;
            _initialValue = value;
            _initialized = true;
            _parameterTypeDescription = new VirtualParameterTypeDescription()
            {
                Id = (uint)identity,
                IsArray = false,
                IsWritable = false,
                Version = version
            };
            FillRange(false);
        }

        protected override void SetValueInternal(V value)
        {
            _value = value;
        }

        /// <summary>
        /// Nothing is serialised: both byte conversions give an empty array, and SetValueFromSource
        /// and SetSource ignore their input.
        /// </summary>
        public override byte[] ConvertValueToBytes(V value)
        {
            return new byte[0];
        }

        public override bool SetValueFromSource(IParameterContractBase newSource)
        {
            return false;
        }

        public override byte[] ToBytes()
        {
            return new byte[0];
        }

        protected override Array GetRange()
        {
            return _range;
        }

        protected override V GetValueFromSource()
        {
            return _initialValue;
        }

        protected override bool GetHasChanges()
        {
            return false;
        }

        public override void SetSource(IParameterContractBase parameterSource)
        {
        }

        protected override void FillRange(bool reset)
        {
            var paremeterEditor = EditorParameters;

            if (!(paremeterEditor is IComboBoxEditorParameters))
            {
                return;
            }
          
            _range = (paremeterEditor as IComboBoxEditorParameters).GetEditorRange(reset) as KeyValuePair<object, string>[];
        }

        /// <summary>
        /// Reloads the choices with reset set to true when the localization changes.
        /// </summary>
        protected override void HandleLocalizationChanged()
        {
            FillRange(true);
        }

        public override bool IsCompound()
        {
            return false;
        }
    }
}

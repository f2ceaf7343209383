/*
 * Exposes one bit field of a compound ulong parameter as an editable value of type V. The
 * constructor stores the raw ulong and takes from the mapping rule the read-only flag, a mask
 * built from its length and offset, and an optional ulong-to-V converter. The base class reads the
 * displayed value through GetValueFromSource, and ValueInt and ToBytes turn the current Value back
 * into ulong bytes through the same converter. For combo-box editor parameters, FillRange caches
 * the range and takes MinValue and MaxValue from it, and a localization change refills it with
 * reset true.
 */
namespace ObreFen.WPF
{
	using System;
	using ObreFen.Common;
	using System.Collections.Generic;
	using System.Linq;
	using ObreFen.Common.Extensions;
	using ObreFen.WPF.Common;

	public class CompoundParameterPartViewModel<V> : ParameterViewModelBase<ulong, V>,
		ICompoundParameterPartViewModel where V : IComparable
	{
		/// <summary>
		/// Raw ulong given at construction; GetValueFromSource converts it each time, and SetSource
		/// and SetValueFromSource leave it untouched.
		/// </summary>
		private readonly ulong _initialValue;

		private readonly bool _isReadOnly;

		private readonly IParameterValueConverter<ulong, V> _converter;

		private KeyValuePair<object, string>[] _range;

		public CompoundParameterPartViewModel(ICompoundParameterMappingRule mappingRule, ulong value) : base(mappingRule.UIDescr)
		{
			this._initialValue = value;
			this._isReadOnly = mappingRule.IsReadOnly;
			this.Mask = mappingRule.Length.GetMask(mappingRule.Offset);
			this.MappingRule = mappingRule;
			// The as cast leaves _converter null when the configured converter is not ulong-to-V;
			// GetIntValue and GetValueFromSource then unbox directly, which succeeds only when V
			// is ulong itself.
			_converter = mappingRule.UIDescr.EditorParameters.ValueConverter as IParameterValueConverter<ulong, V>;
			FillRange(false);
		}

		public ulong Mask { get; }

		public ICompoundParameterMappingRule MappingRule { get; }

		public ulong ValueInt { get { return GetIntValue(Value);} }

		private ulong GetIntValue(V value)
		{
			return _converter?.ConvertBack(value) ?? (ulong) (object) value;
		}

		public override byte[] ConvertValueToBytes(V value)
		{
			return BitConverterEx.ToBytes(GetIntValue(value));
		}

		public override byte[] ConvertValueToBytes(object value)
		{
			// Only a boxed int is turned into bytes, through the int overload; any other object
			// yields null.
			if (value is int)
			{
				var num = (int)value;
				return BitConverterEx.ToBytes(num);
			}

			return null;
		}

		public override bool SetValueFromSource(IParameterContractBase newSource)
		{
			// compound parameters cannot be updated
			return false;
		}

		public override byte[] ToBytes()
		{
			return BitConverterEx.ToBytes(ValueInt);
		}

		protected override Array GetRange()
		{
			return _range;
		}

		protected override void FillRange(bool reset)
		{
			var editorParameters = UIDescr.EditorParameters as IComboBoxEditorParameters;
			if (editorParameters == null)
			{
				return;
			}

			_range = editorParameters.GetEditorRange(reset) as KeyValuePair<object, string>[];
			// The first and last keys become the bounds, so the order of the editor range decides
			// MinValue and MaxValue.
			MinValue = (V)_range.First().Key;
			MaxValue = (V)_range.Last().Key;
			
		}

		protected override V GetValueFromSource()
		{
			return _converter != null ? _converter.Convert(_initialValue) : (V) (object) _initialValue;
		}

		public override void SetSource(IParameterContractBase parameterSource)
		{
		}

		public override bool IsCompound()
		{
			return false;
		}

		protected override bool GetIsReadOnly()
		{
			return _isReadOnly;
		}

		protected override void HandleLocalizationChanged()
		{
			FillRange(true);
		}

		public override string GetLocalizedTitle()
		{
			return MappingRule.GetLocalizedTitle();
		}

		public override object GetValue()
		{
			return Value;
		}
	}
}

/*
 * Extends the enum combo-box editor parameters to report the flags combo-box editor type and carry
 * one optional extra value.
 */
using System;


namespace ObreFen.WPF.Common
{
	using EditorType = ObreFen.WPF.EditorType;

	public class ComboBoxFlagsBasedEditorParameters: ComboBoxEnumBasedEditorParameters
	{
		public object AlwaysSelectedValue
		{
			get;
		}

		public override EditorType EditorType
		{
			get { return EditorType.FlagsComboBox; }
		}

		public ComboBoxFlagsBasedEditorParameters(Type editingType, IParameterValueConverter valueConverter, object alwaysSelectedValue = null)
			: base(editingType, valueConverter)
		{
			// Null when the argument is omitted; with no setter, it cannot change after
			// construction.
			this.AlwaysSelectedValue = alwaysSelectedValue;
		}
	}
}

/*
 * Enumerates editor kinds with default values TextBox 0, ComboBox 1, FlagsComboBox 2.
 */
namespace ObreFen.WPF.Common {
    public enum EditorType {
        TextBox,
        ComboBox,
        FlagsComboBox
    }
}

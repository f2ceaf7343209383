/*
 * Declares what a dropdown editor exposes: its choices and two property paths.
 */
using System;

namespace ObreFen.WPF.Common
{
    public interface IComboBoxEditorParameters : IEditorParameters
    {
        Array GetEditorRange(bool reset);

        string DisplayMemberPath { get; }
        string SelectedValuePath { get; }
    }
}

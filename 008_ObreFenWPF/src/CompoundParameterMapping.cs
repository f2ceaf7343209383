/*
 * Describes how one compound parameter value is split into inner settings: a mapping ties a
 * compound parameter id to a list of rules, and each rule names an inner parameter, its offset and
 * length, whether it is read-only, and its editor parameters. Part view models pair such a rule
 * with a mask and value.
 */
using System.Collections.Generic;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public interface ICompoundParameterMapping
    {
        IEnumerable<ICompoundParameterMappingRule> Rules { get; }
    }

    public interface ICompoundParameterMappingRule
    {
        UIDescr UIDescr { get; }
        bool IsReadOnly { get; }
        int Offset { get; }
        int Length { get; }
        string GetLocalizedTitle();
    }

    /// <summary>The view model of one inner setting: its bits (Mask) in the combined value and its value there.</summary>
    public interface ICompoundParameterPartViewModel : IParameterViewModelBase
    {
        ulong Mask { get; }
        ulong ValueInt { get; }
        ICompoundParameterMappingRule MappingRule { get; }
    }

    public class CompoundParameterMapping : ICompoundParameterMapping
    {
        public ObreFen.Common.ParametersIdentity.Parameters CompoundParameterId { get; set; }

        public IList<CompoundParameterMappingRule> Rules { get; set; }

        /// <summary>
        /// Hands out the same list object through the interface, typed as IEnumerable, without
        /// copying it.
        /// </summary>
        IEnumerable<ICompoundParameterMappingRule> ICompoundParameterMapping.Rules => Rules;

    }

    public class CompoundParameterMappingRule : ICompoundParameterMappingRule
    {
        public ObreFen.Common.ParametersIdentity.Parameters InnerParameterId { get; set; }

        public IEditorParameters EditorParameters { get; set; }

        public bool IsReadOnly { get; set; }

        public int Offset { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// Builds a new UIDescr on every read, so a changed EditorParameters shows up on the next
        /// read.
        /// </summary>
        public UIDescr UIDescr => new UIDescr(EditorParameters);

        /// <summary>
        /// The title comes from InnerParameterId's enum description, not from EditorParameters.
        /// </summary>
        public string GetLocalizedTitle() => LocalizationHelper.GetEnumDescription(InnerParameterId);

    }
}

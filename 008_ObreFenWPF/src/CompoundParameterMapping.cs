using System.Collections.Generic;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    /// <summary>
    /// Maps one combined device setting to the inner settings packed inside it, one rule per inner
    /// setting.
    /// </summary>
    public class CompoundParameterMapping
    {
        public ObreFen.Common.ParametersIdentity.Parameters CompoundParameterId { get; set; }

        public IList<CompoundParameterMappingRule> Rules { get; set; }

    }

    public class CompoundParameterMappingRule
    {
        public ObreFen.Common.ParametersIdentity.Parameters InnerParameterId { get; set; }

        public IEditorParameters EditorParameters { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Offset and Length give where the inner setting sits inside the combined value; no bounds
        /// check is made here.
        /// </summary>
        public int Offset { get; set; }

        public int Length { get; set; }

    }
}

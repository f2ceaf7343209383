/*
 * Supplies the choices for a byte-valued on/off editor, passing typeof(byte) to the enum-based
 * base class.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
namespace ObreFen.WPF.Common
{
    public class ComboBoxOnOffEditorParameters : ComboBoxEnumBasedEditorParameters
    {
        public ComboBoxOnOffEditorParameters() : base(typeof(byte), null)
        {
        }

        /// <summary>
        /// ToArray yields KeyValuePair items, with off (0) before on (1).
        /// </summary>
        protected override System.Array GetRange()
        {
            return new Dictionary<object, string>
            {
                {(byte)0, LocalizationHelper.OffTitle},
                {(byte)1, LocalizationHelper.OnTitle}
            }.ToArray();
        }
    }
}

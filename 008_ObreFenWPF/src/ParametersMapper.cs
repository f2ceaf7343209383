/*
 * Turns a parameter contract into a view model whose generic type arguments are chosen at runtime
 * from the parameter's type and editor descriptions. Map is the entry point. From protocol V11_15
 * on, every parameter goes through one path that ignores compound mappings. Older versions split
 * parameters into simple and compound ones, and an input that already is a view model is returned
 * unchanged. Construction uses reflection; any exception is logged to the server log and turns
 * into a null result, so callers must expect null.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class ParametersMapper
    {
        public static IParameterViewModelBase Map(this IParameterContractBase input, ProtocolVersion version)
        {
            // Newer protocol versions never reach MapCompound, even for compound parameters.
            if (version>= ProtocolVersion.V11_15)
            {
                return MapNewVersion(input);
            }

            if (!input.IsCompound())
            {
                return MapSimple(input);
            }

            return MapCompound(input);
        }

        private static IParameterViewModelBase MapNewVersion(this IParameterContractBase input)
        {
            var editorParams = input.UIDescr.EditorParameters;
            // Without editor parameters there is nothing to choose a view model type from, so null
            // is returned.
            if (editorParams == null)
            {
                return null;
            }
            IParameterViewModelBase res = null;

            try
            {
                var type = input.TypeDescr.GetParameterElementType();

                // Arrays take precedence over flags: an array with a FlagsComboBox editor still
                // becomes an ArrayParameterViewModel.
                var genericType = input.TypeDescr.IsArray ? typeof(ArrayParameterViewModel<>) :
                    editorParams.EditorType == EditorType.FlagsComboBox ? typeof(FlagParameterViewModel<>)
                    : typeof(ParameterViewModel<,>);
                // Array and flag view models take only the editing type, while the plain view
                // model also takes the element type; for example, element type Byte with editing
                // type Int32 gives ParameterViewModel<Byte, Int32>.
                var arguments = (input.TypeDescr.IsArray || (editorParams.EditorType == EditorType.FlagsComboBox))
                    ? new[] { editorParams.EditingType }
                    : new[] { type, editorParams.EditingType };
                // The chosen constructor receives the contract itself; a missing matching
                // constructor or a rejected type argument throws, and the exception is logged
                // below.
                res = (IParameterViewModelBase)Activator.CreateInstance(genericType.MakeGenericType(arguments), input);
            }
            catch (Exception ex) { LogManager.ServerLog.Exception(ex); }

            return res;
        }

        private static IParameterViewModelBase MapSimple(this IParameterContractBase input)
        {
            // An input that already implements the view model interface is reused as it is instead
            // of being wrapped.
            return input is IParameterViewModelBase
                ? (IParameterViewModelBase)input
                : CreateSimpleParameterViewModel(input);

        }

        private static IParameterViewModelBase MapCompound(this IParameterContractBase input)
        {
            var mapping = input.UIDescr.CompoundMapping;

            return input is IParameterViewModelBase
                ? (IParameterViewModelBase)input
                : CreateCompoundParameterViewModel(mapping, input);
        }



        private static IParameterViewModelBase CreateSimpleParameterViewModel(IParameterContractBase input)
        {

            var editorParams = input.UIDescr.EditorParameters;
            if (editorParams == null)
            {
                return null;
            }
            IParameterViewModelBase res = null;

            try
            {
                var type = input.TypeDescr.GetParameterElementType();

                var genericType = input.TypeDescr.IsArray ? typeof(ArrayParameterViewModel<>) :
                    editorParams.EditorType == EditorType.FlagsComboBox ? typeof(FlagParameterViewModel<>)
                    : typeof(ParameterViewModel<,>);
                var arguments = (input.TypeDescr.IsArray || (editorParams.EditorType == EditorType.FlagsComboBox))
                    ? new[] { editorParams.EditingType }
                    : new[] { type, editorParams.EditingType };
                res = (IParameterViewModelBase)Activator.CreateInstance(genericType.MakeGenericType(arguments), input);
            }
            catch (Exception ex)
            {
                LogManager.ServerLog.Exception(ex);
            }

            return res;
        }

        private static IParameterViewModelBase CreateCompoundParameterViewModel(ICompoundParameterMapping mapping, IParameterContractBase input)
        {
            IParameterViewModelBase res = null;
            try
            {
                var type = input.TypeDescr.GetParameterElementType();

                var genericType = typeof(CompoundParameterViewModel<>);
                var arguments = new[]
                {
                    input.TypeDescr.GetParameterType()
                };
                // The compound view model is closed over the parameter's full type, not its
                // element type, and its constructor receives both the contract and the compound
                // mapping.
                res = (IParameterViewModelBase)Activator.CreateInstance(genericType.MakeGenericType(arguments), input, mapping);
            }
            catch (Exception ex)
            {
                LogManager.ServerLog.Exception(ex);
            }

            return res;
        }
    }
}

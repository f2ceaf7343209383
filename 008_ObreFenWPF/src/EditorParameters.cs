using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public enum EditorType
    {
        TextBox,
        ComboBox,
        FlagsComboBox,
        LevelsControl
    }
}

namespace ObreFen.WPF.Common
{
    /// <summary>
    /// Интерфейс описывает параметры для редактирования значения
    /// </summary>
    public interface IEditorParameters
    {
        /// <summary>
        /// Chooses which control the UI uses for the value.
        /// </summary>
        EditorType EditorType { get; }
        /// <summary>
        /// Тип, значение которого будем изменять. Нужно для сериализации/десериализации объекта
        /// </summary>
        Type EditingType { get; }
        /// <summary>
        /// Конвертер свойства из/в объект, который отображаем в ui
        /// </summary>
        IParameterValueConverter ValueConverter { get; }
    }
}

namespace ObreFen.WPF
{
    public interface IParameterValueConverter<T, V> : IParameterValueConverter
    {
        /// <summary>
        /// Convert turns the stored value into the UI value; ConvertBack is its reverse.
        /// </summary>
        V Convert(T input);
        T ConvertBack(V input);
    }
}

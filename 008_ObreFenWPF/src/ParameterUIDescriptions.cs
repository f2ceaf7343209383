/*
 * The editor of each parameter the app shows: team colour and weapon type as enum combo boxes
 * (legacy weapons carry their type in DeviceID), the team mask as flags, the game finish
 * condition as its enum, damage from the fixed damage list, on/off switches, durations and timers
 * as int, the stored int teams count as the byte the scenario reads, serial numbers and MAC
 * addresses in hex, other arrays as text and any other number as itself in a text box.
 */
using System;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    internal static class ParameterUIDescriptions
    {
        public static UIDescr Create(IParameterContractBase parameter)
        {
            return new UIDescr(GetEditorParameters(parameter.ParameterType, parameter.TypeDescr));
        }

        private static IEditorParameters GetEditorParameters(ParameterIdentification parameter, IParameterTypeDescription type)
        {
            if (type.IsArray)
            {
                return parameter == ParameterIdentification.SerialNumber || parameter == ParameterIdentification.MacAddress
                    ? new TextBoxEditorParameters(typeof(string), ParameterValueConverters.SerialNumberConverter)
                    : new TextBoxEditorParameters(typeof(string), ParameterValueConverters.StringConverter);
            }

            var elementType = type.GetParameterElementType();
            var isByte = elementType == typeof(byte);
            switch (parameter)
            {
                case ParameterIdentification.TeamColor when isByte:
                    return new ComboBoxEnumBasedEditorParameters(typeof(TeamValue), ParameterValueConverters.TeamColorConverter);
                case ParameterIdentification.WeaponType when isByte:
                case ParameterIdentification.DeviceID when isByte:
                    return new ComboBoxEnumBasedEditorParameters(typeof(WeaponType), ParameterValueConverters.WeaponTypeConverter);
                case ParameterIdentification.TeamMask when isByte:
                    return new ComboBoxFlagsBasedEditorParameters<TeamMask>(new EnumByteParameterValueConverter<TeamMask>(), TeamMask.None, TeamMask.None);
                case ParameterIdentification.GameFinishConditionType when elementType == typeof(int):
                    return new ComboBoxEnumBasedEditorParameters(typeof(GameFinishConditionType), new EnumIntParameterValueConverter<GameFinishConditionType>());
                case ParameterIdentification.TeamsCount when elementType == typeof(int):
                    return new TextBoxEditorParameters(typeof(byte), new IntByteParameterValueConverter());
                case ParameterIdentification.BulletDamage when isByte:
                case ParameterIdentification.GrenadeDamage when isByte:
                    return new ComboBoxDamageEditorParameters();
                case ParameterIdentification.FriendlyFire when isByte:
                case ParameterIdentification.VampireMode when isByte:
                case ParameterIdentification.RestoreCartridgesOnRevive when isByte:
                    return new ComboBoxOnOffEditorParameters();
                case ParameterIdentification.BombTimer:
                case ParameterIdentification.CaptureTime:
                case ParameterIdentification.OwnedTime:
                case ParameterIdentification.AutorevivalDuration:
                    return new TextBoxEditorParameters(typeof(int), ParameterValueConverters.DurationConverter(elementType));
            }

            return new TextBoxEditorParameters(elementType, null);
        }
    }
}

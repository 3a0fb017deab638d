/*
 * Lists the login methods: basic credentials, a named Windows user, or the current Windows user.
 */
using System.ComponentModel;
using IR.Util;
using IR.Util.Translation;

namespace MilestoneCommon;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum LoginType
{
    [IRDescription("Basic")] Basic,
    [IRDescription("Windows User")] Windows,
    [IRDescription("Current Windows User")] WindowsDefault
}

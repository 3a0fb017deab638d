/*
 * Lists the supported video container formats, each displayed as its lowercase extension text.
 */
using System.ComponentModel;
using IR.Util;
using IR.Util.Translation;

namespace MilestoneCommon;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum FileExtension
{    
    [IRDescription("avi")]
    Avi,
    [IRDescription("mkv")]
    Mkv
}

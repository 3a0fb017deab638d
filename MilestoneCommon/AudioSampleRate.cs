/*
 * Lists the selectable audio sample rates, each shown to users through its Hz description label.
 */
using System.ComponentModel;
using IR.Util;
using IR.Util.Translation;

namespace MilestoneCommon;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum AudioSampleRate
{
    [IRDescription("8000Hz")] EightThousand,
    [IRDescription("16000Hz")] SixteenThousand,
    [IRDescription("44100Hz")] FourtyThousand,
}

/*
 * Lists the event categories that snapshots support, shown by their labels: LPR or analytics.
 */
using System.ComponentModel;
using IR.Util;
using IR.Util.Translation;

namespace MilestoneCommon;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum SupportedSnapshotEvents
{
    [IRDescription("LPR")] LPR,
    [IRDescription("Analytics")] Analytics
}

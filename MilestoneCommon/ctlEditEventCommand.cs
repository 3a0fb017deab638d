/*
 * Provides an editor control for a command that triggers a recorder event. The DataSource property
 * hands the command object to commandBindingSource, whose EventFQID is bound to the lookup.
 * InitializeControl fills the lookup's choices from the DefinedEvents saved in the device's
 * attributes. If those attributes don't deserialize to recorder data, the list keeps its
 * design-time type and offers no events.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using IR.Integriti.Integration.Interface;
using InterfaceTypes = IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;

namespace MilestoneCommon
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class ctlEditEventCommand : DevExpress.XtraEditors.XtraUserControl, ICommandEditor
    {
        public ctlEditEventCommand()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden from designer serialization, so the form designer never writes a value for it
        /// into generated code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        RefreshPropertiesAttribute(RefreshProperties.All),
        CategoryAttribute("Data"), Bindable(true)
        ]
        public object DataSource { get { return commandBindingSource.DataSource; } set { commandBindingSource.DataSource = value; } }

        public void InitializeControl(InterfaceTypes.DeviceInfo context)
        {
            var data = SerializeHelper.DeserializeItem<MilestoneRecorderData>(context.Attributes);
            if (data != null)
                eventsBindingSource.DataSource = data.DefinedEvents;
        }
    }
}

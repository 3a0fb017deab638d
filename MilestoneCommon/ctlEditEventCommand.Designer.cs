namespace MilestoneCommon
{
    partial class ctlEditEventCommand
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LookUpEdit eventLookUpEdit;
        private DevExpress.XtraEditors.LabelControl eventLabel;
        private System.Windows.Forms.BindingSource eventsBindingSource;
        private System.Windows.Forms.BindingSource commandBindingSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.eventLookUpEdit = new DevExpress.XtraEditors.LookUpEdit();
            this.eventLabel = new DevExpress.XtraEditors.LabelControl();
            this.commandBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.eventsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.eventLookUpEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.commandBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // eventLookUpEdit
            // 
            this.eventLookUpEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eventLookUpEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.commandBindingSource, "EventFQID", true));
            this.eventLookUpEdit.Location = new System.Drawing.Point(58, 12);
            this.eventLookUpEdit.Name = "eventLookUpEdit";
            this.eventLookUpEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.eventLookUpEdit.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Name", 37, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Near)});
            this.eventLookUpEdit.Properties.DataSource = this.eventsBindingSource;
            this.eventLookUpEdit.Properties.DisplayMember = "Name";
            this.eventLookUpEdit.Properties.NullText = "Select an Event...";
            this.eventLookUpEdit.Properties.ValueMember = "ItemFQID";
            this.eventLookUpEdit.Size = new System.Drawing.Size(246, 20);
            this.eventLookUpEdit.TabIndex = 0;
            // 
            // eventLabel
            // 
            this.eventLabel.Location = new System.Drawing.Point(10, 15);
            this.eventLabel.Name = "eventLabel";
            this.eventLabel.Size = new System.Drawing.Size(32, 13);
            this.eventLabel.TabIndex = 1;
            this.eventLabel.Text = "Event:";
            // 
            // commandBindingSource
            // 
            this.commandBindingSource.DataSource = typeof(MilestoneCommon.MilestoneEventCommand);
            // 
            // eventsBindingSource
            // 
            this.eventsBindingSource.DataSource = typeof(MilestoneCommon.MilestoneItemData);
            // 
            // ctlEditEventCommand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.eventLabel);
            this.Controls.Add(this.eventLookUpEdit);
            this.Name = "ctlEditEventCommand";
            this.Size = new System.Drawing.Size(314, 44);
            ((System.ComponentModel.ISupportInitialize)(this.eventLookUpEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.commandBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventsBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

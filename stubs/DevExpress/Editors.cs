// Stand-in for the DevExpress WinForms editors (DevExpress.XtraEditors): thin controls over Windows Forms with
// only the members that the plug-in's editor control uses. The LookUpEdit lists its data source's
// DisplayMember, stores the chosen row's ValueMember into EditValue (and so into what it is bound to), and
// shows NullText while nothing is chosen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public enum FormatType { None }

    public enum HorzAlignment { Near }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }

    /// <summary>A button of an editor; the stand-in's LookUpEdit shows the combo's own drop-down button.</summary>
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { }
    }

    public class LookUpColumnInfo
    {
        /// <summary>A column of the drop-down; the stand-in's list shows the DisplayMember alone.</summary>
        public LookUpColumnInfo(string fieldName, string caption, int width, Utils.FormatType formatType, string formatString, bool visible, Utils.HorzAlignment alignment) { }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of a <see cref="LookUpEdit"/>.</summary>
    public class RepositoryItemLookUpEdit : ISupportInitialize
    {
        readonly LookUpEdit _owner;
        object _dataSource;
        bool _initializing;

        internal RepositoryItemLookUpEdit(LookUpEdit owner) { _owner = owner; }

        public List<EditorButton> Buttons { get; } = new List<EditorButton>();
        public List<LookUpColumnInfo> Columns { get; } = new List<LookUpColumnInfo>();
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public string NullText { get; set; } = "";

        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is IBindingList old)
                    old.ListChanged -= OnListChanged;
                _dataSource = value;
                if (_dataSource is IBindingList list)
                    list.ListChanged += OnListChanged;
                OnListChanged(this, null);
            }
        }

        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (!_initializing)
                _owner.Fill();
        }

        public void BeginInit() => _initializing = true;

        public void EndInit()
        {
            _initializing = false;
            _owner.Fill();
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl { }

    public class LabelControl : Label { }

    public class LookUpEdit : ComboBox
    {
        readonly List<object> _values = new List<object>();
        object _editValue;

        public LookUpEdit()
        {
            Properties = new RepositoryItemLookUpEdit(this);
            // nothing chosen is stored as null, not DBNull, into what the editor is bound to
            DataBindings.CollectionChanged += (s, e) =>
            {
                if (e.Element is Binding binding)
                    binding.DataSourceNullValue = null;
            };
        }

        public RepositoryItemLookUpEdit Properties { get; }

        public event EventHandler EditValueChanged;

        public object EditValue
        {
            get => _editValue;
            set
            {
                _editValue = value is DBNull ? null : value;
                ShowValue();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        static object Field(object row, string member) =>
            string.IsNullOrEmpty(member) ? row : TypeDescriptor.GetProperties(row)[member]?.GetValue(row);

        internal void Fill()
        {
            Items.Clear();
            _values.Clear();
            if (Properties.DataSource is IList rows)
                foreach (var row in rows)
                {
                    Items.Add(Convert.ToString(Field(row, Properties.DisplayMember)));
                    _values.Add(Field(row, Properties.ValueMember));
                }
            ShowValue();
        }

        void ShowValue()
        {
            SelectedIndex = _values.FindIndex(v => Equals(v, _editValue));
            if (SelectedIndex < 0)
                Text = Properties.NullText;
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            EditValue = SelectedIndex >= 0 ? _values[SelectedIndex] : null;
            foreach (Binding binding in DataBindings)
                if (binding.PropertyName == nameof(EditValue))
                    binding.WriteValue();
        }
    }
}

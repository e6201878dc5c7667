namespace LordaRio.UI.UserControls
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using AsyncClient.DataTypes.Full;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;

    /// <summary>
    /// The item list of a workspace: a row an item, a column a field of its list row (named by the
    /// first item's fields), each ListViewItem holding its ItemInfo.
    /// </summary>
    public class UGListControl : UGContainer
    {
        private readonly ListView _itemList;

        public UGListControl()
        {
            _itemList = new ListView
            {
                Dock = DockStyle.Fill,
                Name = "ItemList",
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = true,
                BorderStyle = BorderStyle.None,
                BackColor = Colors.ListBackColor,
                ForeColor = Colors.FontColor
            };
            Controls.Add(_itemList);
            ControlFiller();
        }

        public ListView ItemList
        {
            get { return _itemList; }
        }

        /// <summary>
        /// The items a row each; the columns are the fields of the mail list (their names are
        /// resource macros, e.g. "@@Column2Msg@@"), named by the first item's.
        /// </summary>
        public void ShowItems(List<ItemInfo> items)
        {
            _itemList.BeginUpdate();
            try
            {
                _itemList.Items.Clear();
                _itemList.Columns.Clear();
                if (items.Count == 0)
                {
                    return;
                }

                List<Field> first = MailFields(items[0]);
                if (first.Count == 0)
                {
                    _itemList.Columns.Add(string.Empty, 300);
                }
                foreach (Field field in first)
                {
                    _itemList.Columns.Add(Utils.ParseString(field.Name, true, false), 150);
                }

                foreach (ItemInfo item in items)
                {
                    List<Field> fields = MailFields(item);
                    ListViewItem row = new ListViewItem(fields.Count > 0 ? fields[0].Text : item.Name);
                    for (int i = 1; i < fields.Count; i++)
                    {
                        row.SubItems.Add(fields[i].Text);
                    }
                    row.Tag = item;
                    _itemList.Items.Add(row);
                }
            }
            finally
            {
                _itemList.EndUpdate();
            }
        }

        private static List<Field> MailFields(ItemInfo item)
        {
            List<Field> fields = new List<Field>();
            if (item.Data != null)
            {
                foreach (Field field in item.Data)
                {
                    if (field.ColumnMask.Contains(Field.MailColumnNo))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }
    }
}

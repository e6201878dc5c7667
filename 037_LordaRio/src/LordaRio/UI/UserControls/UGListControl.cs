namespace LordaRio.UI.UserControls
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using AsyncClient.DataTypes.Full;

    using LordaRio.Resources;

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
            ContainerName = "UGListControl";
            ControlFiller();
        }

        public ListView ItemList
        {
            get { return _itemList; }
        }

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

                List<Field> first = items[0].Data ?? new List<Field>();
                if (first.Count == 0)
                {
                    _itemList.Columns.Add(string.Empty, 300);
                }
                foreach (Field field in first)
                {
                    _itemList.Columns.Add(field.Name, 150);
                }

                foreach (ItemInfo item in items)
                {
                    ListViewItem row = null;
                    if (item.Data == null || item.Data.Count == 0)
                    {
                        row = new ListViewItem(item.Name);
                    }
                    else
                    {
                        foreach (Field field in item.Data)
                        {
                            if (row == null)
                            {
                                row = new ListViewItem(field.Text);
                            }
                            else
                            {
                                row.SubItems.Add(field.Text);
                            }
                        }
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
    }
}

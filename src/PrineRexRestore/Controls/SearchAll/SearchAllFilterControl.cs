using System;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Popups;

namespace PrineRexRestore.Controls.SearchAll
{
    /// <summary>
    /// The search tab: the name to look for (a wildcard) and the search button; the search runs
    /// over the backups loaded in a progress popup, and its results show in the form's results
    /// panel in place of the browse view while the tab is shown.
    /// </summary>
    public class SearchAllFilterControl : UserControl
    {
        private readonly Label nameLabel = new Label();
        private readonly TextBox nameTextBox = new TextBox();
        private readonly Button searchButton = new Button();
        private SearchAllFilterController controller;

        [LocalizedSetting]
        static string lsNameLabel = "File name (wildcards * and ? allowed):";
        [LocalizedSetting]
        static string lsSearchButton = "Search";
        [LocalizedSetting]
        static string lsSearching = "Searching the backups";

        public SearchAllFilterControl()
        {
            nameLabel.Text = lsNameLabel;
            nameLabel.AutoSize = true;
            nameLabel.Location = new System.Drawing.Point(6, 10);
            nameTextBox.Location = new System.Drawing.Point(8, 30);
            nameTextBox.Width = 220;
            nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            searchButton.Text = lsSearchButton;
            searchButton.Location = new System.Drawing.Point(8, 60);
            searchButton.Click += (sender, e) => Search();
            Controls.Add(nameLabel);
            Controls.Add(nameTextBox);
            Controls.Add(searchButton);
        }

        public SearchAllFilterController Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        public void Search()
        {
            if (controller == null)
                return;
            controller.SearchResultData.Criteria.WildCard = nameTextBox.Text;
            using (var popup = new ProgressPopup())
            {
                popup.ProgressState.CancelEnabled = true;
                popup.ProgressState.ProgressEnabled = true;
                popup.Title = lsSearching;
                popup.DisplayAndRun((args, progressState) =>
                {
                    controller.Progress = progressState;
                    controller.NewSearch();
                }, "", FindForm());
            }
        }

        public void ShowControl()
        {
            ShowResults(true);
        }

        public void HideControl()
        {
            ShowResults(false);
        }

        /// <summary>
        /// The form's search results panel shows in place of its browse view, or the other way.
        /// </summary>
        private void ShowResults(bool show)
        {
            Form form = FindForm();
            if (form == null)
                return;
            foreach (Control results in form.Controls.Find("pnl_SearchAllControlContainer", true))
                results.Visible = show;
            foreach (Control browse in form.Controls.Find("BrowserSplitContainer", true))
                browse.Visible = !show;
        }
    }
}

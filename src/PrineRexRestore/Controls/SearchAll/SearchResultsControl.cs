/*
 * Shows the results held by a SearchAllFilterController in a checkbox ListView and turns the
 * checked rows into restore objects. Assigning Controller attaches handlers for the controller's
 * events and resets the list; each results update is moved onto the UI thread and redraws the
 * page. Clicking a row's arrow image expands or collapses that file's other versions into a
 * ListView group keyed by its file path. GetRestoreObject batches checked ungrouped rows by
 * catalogue and builds one restore object per checked grouped row. SelectionsChanged fires when
 * checks change or the list is reset, so listeners can re-read IsRestoreAllowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Windows.Forms.BorderedPanels;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.BA.Restore;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Restore;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;

namespace PrineRexRestore.Controls.SearchAll
{
    public class SearchResultsControl : BorderedPanel, IProvideRestoreObject
    {
        /// <summary>
        /// Group header for an expanded row: {0} gets the file name and {1} the count of other
        /// versions plus one, so a file with 2 other versions reads "name :- 3 Unique versions".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsGroupName = "{0} :- {1} Unique versions";
        /// <summary>
        /// Tooltips swapped on the toggled row: the hide text while it is expanded (image 2), the
        /// show text while it is collapsed (image 1).
        /// </summary>
        [LocalizedSetting]
        static string lsHideVersions = "Click arrow to hide previous versions";
        [LocalizedSetting]
        static string lsShowVersions = "Click arrow to show previous versions";
        private System.Windows.Forms.ListView lvc_Results;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel panel1;
        private System.Windows.Forms.ImageList SearchImageList;
        private SearchAllFilterController controller = null;
        /// <summary>
        /// Taken once when the control is created and handed to every RestoreObject built here; the
        /// traversers instead read PasswordPrompterInstance at the moment they are built.
        /// </summary>
        private IPasswordPrompter<CatalogueID> cataloguePasswordPrompter = MainFormController.PasswordPrompterInstance;

        public SearchResultsControl()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(SearchResultsControl));

            // Add some columns to sort on.
            lvc_Results.Columns.AddRange(SearchResultListViewItem.GetColumnHeader());
        }

        public SearchAllFilterController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                // A null value only clears the field; a non-null one gets both handlers attached
                // and the list reset through InitControl. Handlers are not detached here, so each
                // non-null assignment adds another pair.
                controller = value;
                if (controller != null)
                {
                    controller.repositoryUpdated += new EventHandler(controller_repositoryUpdated);
                    controller.SearchResultsUpdated += new EventHandler(controller_SearchResultsUpdated);
                    InitControl();
                }
            }
        }

        public RestoreModeType RestoreModeType
        {
            get
            {
                return RestoreModeType.Search;
            }
        }

        /// <summary>
        /// True as soon as any row is checked, whether grouped or not; an empty list gives false.
        /// </summary>
        public bool IsRestoreAllowed
        {
            get
            {
                foreach (ListViewItem lvi in lvc_Results.Items)
                {
                    if (lvi.Checked)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Runs on each controller assignment and each repository update: registers this control as
        /// the restore source, binds the controller's sorter and image lists, then empties both the
        /// list and the controller.
        /// </summary>
        private void InitControl()
        {
            if (controller != null)
            {
                MainFormController.Instance.RegisterRestoreObjectProvider(this);
                // Create a sorter object and bind it to the ListView to perfom the sorting.
                lvc_Results.ListViewItemSorter = controller.Sorter;

                // Small and Large icon lists are need to display graphic for the 'more ...' link
                lvc_Results.SmallImageList = SearchImageList;
                lvc_Results.LargeImageList = SearchImageList;
                lvc_Results.ShowItemToolTips = true;

                // Clearing drops every checked row, so listeners are told before the controller is
                // cleared.
                lvc_Results.Items.Clear();
                if (SelectionsChanged != null)
                {
                    SelectionsChanged(this, new EventArgs());
                }

                controller.Clear();
            }
        }

        private void controller_SearchResultsUpdated(object sender, EventArgs e)
        {
            // The event can come from another thread; Invoke re-enters this handler on the UI
            // thread and waits, and the early return stops the off-thread call touching the list.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(controller_SearchResultsUpdated), new object[] { sender, e });
                return;
            }
            controller.SearchAll = false;
            DisplayPage();
        }

        /// <summary>
        /// Rebuilds the list from the controller's current page, starting at index 0. ItemChecked
        /// is detached around the rebuild so adding rows raises no SelectionsChanged.
        /// </summary>
        private void DisplayPage()
        {
            // Remove the events to prevent them firing while we update the list
            lvc_Results.ItemChecked -= new ItemCheckedEventHandler(lvc_Results_ItemChecked);
            lvc_Results.BeginUpdate(); // Start updating the list
            lvc_Results.Items.Clear();

            // With a page count of zero or less the list stays empty; a null array from the
            // controller also leaves it empty.
            if (controller.CurrentPage > 0)
            {
                SearchResultListViewItem[] lvis = controller.GetNewListViewItemsForListView(0);
                if (lvis != null)
                {
                    lvc_Results.Items.AddRange(lvis);
                }
            }

            lvc_Results.EndUpdate();
            lvc_Results.ItemChecked += new ItemCheckedEventHandler(lvc_Results_ItemChecked);
        }

        /// <summary>
        /// Runs the search continuation inside a cancellable progress popup and only calls
        /// MoreRequest after the popup has closed and been disposed.
        /// </summary>
        private void ConductFurtherSearch()
        {
            using (ProgressPopup progressPopup = new ProgressPopup())
            {
                progressPopup.ProgressState.CancelEnabled = true;
                progressPopup.ProgressState.ProgressEnabled = true;
                progressPopup.DisplayAndRun(new ProgressPopup.functionToPerform(ContinueSearch), "", this);
            }
            controller.MoreRequest();
        }

        private void ContinueSearch(object args, ProgressState progressState)
        {
            // The controller gets the popup's ProgressState first so ContinueSearch can report
            // progress and see a cancel.
            controller.Progress = progressState;
            controller.ContinueSearch();
        }

        private void lvc_Results_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The sorter exists only once a controller is set; setting its column and calling Sort
            // re-orders every row.
            if (controller != null)
            {
                controller.Sorter.ColumnToSort = e.Column;
                lvc_Results.Sort();
            }
        }

        /// <summary>
        /// SingleVersion true returns checked rows with no group (collapsed or never expanded);
        /// false returns checked rows inside an expanded group. For example, an expanded file with
        /// three version rows, two checked, gives those two for false and nothing for true.
        /// </summary>
        public List<SearchResult> GetSelectedItems(bool SingleVersion)
        {
            List<SearchResult> ret = new List<SearchResult>();
            foreach (SearchResultListViewItem lvi in lvc_Results.Items)
            {
                if ( (lvi.Checked) && ((lvi.Group != null) == !SingleVersion)  )
                {
                    ret.Add((SearchResult)lvi.Tag);
                }
            }
            // GetRestoreObject merges only adjacent entries of the same catalogue, so this order
            // decides how many restore objects the single-version pass builds.
            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Single versions become one restore object per run of same-catalogue entries; every
        /// grouped version becomes its own restore object with a rename index.
        /// </summary>
        public IRestoreObject GetRestoreObject()
        {
            RestoreObjects toBeReturned = new RestoreObjects();

            // First the single versions. We need to group by catalouge
            Path path = Path.FromString("");
            string name = "";
            FileCatalogueTraverser fileCatalogueTraverser = null;
            FileSelections selections = null;
            IBackupDestinationForFileCatalogues alternate;
            RestoreObject restoreObject; 
            foreach (SearchResult sr in GetSelectedItems(true))
            {
                // A change in catalogue name or path closes the open batch. For sorted results A,
                // A, B this yields two restore objects, the first holding two selections.
                if ((name != sr.FileCatalogName) || (path != Path.FromString(sr.FileCatalogPath)))
                {
                    // Are we changing to a new catalogue.

                    if (selections != null)
                    {
                        // if so then create restore.
                        alternate = MainFormController.Instance.GetAlternateLocationForCatalogueKey(fileCatalogueTraverser.FileCatalogue.catalogueMetadata.GetCatalogueKey());
                        // Flushes the previous batch, using the alternate backup location looked
                        // up by that catalogue's key.
                        toBeReturned.AddRestoreObject(new RestoreObject(new RestoreSelections(fileCatalogueTraverser, selections), cataloguePasswordPrompter, alternate));
                    }
                    path = Path.FromString(sr.FileCatalogPath);
                    name = sr.FileCatalogName;
                    fileCatalogueTraverser = new FileCatalogueTraverser(name, path, MainFormController.PasswordPrompterInstance);
                    selections = new FileSelections();
                }
                selections.AddSelection(new FileSelection(sr.FilePath, true, sr.FileInformation.IsDirectory));
            }
            // Flushes the last batch; when no ungrouped rows are checked, selections is still null
            // and nothing is added.
            if (selections != null)
            {
                alternate = MainFormController.Instance.GetAlternateLocationForCatalogueKey(fileCatalogueTraverser.FileCatalogue.catalogueMetadata.GetCatalogueKey());
                toBeReturned.AddRestoreObject(new RestoreObject(new RestoreSelections(fileCatalogueTraverser, selections), cataloguePasswordPrompter, alternate));
            }

            // Then the multi versions, one restore object each.
            foreach (SearchResult sr in GetSelectedItems(false))
            {
                // Each grouped version gets its own traverser and restore object, even when
                // several share a catalogue.
                path = Path.FromString(sr.FileCatalogPath);
                name = sr.FileCatalogName;
                fileCatalogueTraverser = new FileCatalogueTraverser(name, path, MainFormController.PasswordPrompterInstance);
                selections = new FileSelections();
                selections.AddSelection(new FileSelection(sr.FilePath, true, sr.FileInformation.IsDirectory));
                alternate = MainFormController.Instance.GetAlternateLocationForCatalogueKey(fileCatalogueTraverser.FileCatalogue.catalogueMetadata.GetCatalogueKey());
                restoreObject = new RestoreObject(new RestoreSelections(fileCatalogueTraverser, selections), cataloguePasswordPrompter, alternate);
                // A negative count becomes a positive rename index, e.g. -2 gives 2; zero or a
                // positive count gives 0.
                if (sr.OtherVersionsCount < 0)
                {
                    restoreObject.RenameIndex = 0 - sr.OtherVersionsCount;
                }
                else
                {
                    restoreObject.RenameIndex = 0;
                }
                toBeReturned.AddRestoreObject(restoreObject);
            }

            path = null;
            fileCatalogueTraverser = null;
            selections = null;

            return toBeReturned;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // These disposes are required as they prevent the list view holding file handles/fail to release file unmanaged resources
                if (lvc_Results != null)
                {
                    // SearchImageList was created inside components, so components.Dispose frees
                    // it; the list view's references are dropped first.
                    lvc_Results.SmallImageList = null;
                    lvc_Results.LargeImageList = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchResultsControl));
            this.lvc_Results = new System.Windows.Forms.ListView();
            this.SearchImageList = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.SuspendLayout();
            // 
            // lvc_Results
            // 
            this.lvc_Results.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lvc_Results.AllowColumnReorder = true;
            this.lvc_Results.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvc_Results.CheckBoxes = true;
            this.lvc_Results.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvc_Results.FullRowSelect = true;
            this.lvc_Results.HideSelection = false;
            this.lvc_Results.LargeImageList = this.SearchImageList;
            this.lvc_Results.Location = new System.Drawing.Point(1, 0);
            this.lvc_Results.Name = "lvc_Results";
            this.lvc_Results.ShowItemToolTips = true;
            this.lvc_Results.Size = new System.Drawing.Size(630, 468);
            this.lvc_Results.SmallImageList = this.SearchImageList;
            this.lvc_Results.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvc_Results.TabIndex = 0;
            this.lvc_Results.UseCompatibleStateImageBehavior = false;
            this.lvc_Results.View = System.Windows.Forms.View.Details;
            this.lvc_Results.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvc_Results_MouseUp);
            this.lvc_Results.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvc_Results_ColumnClick);
            // 
            // SearchImageList
            // 
            this.SearchImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("SearchImageList.ImageStream")));
            this.SearchImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.SearchImageList.Images.SetKeyName(0, "blank.bmp");
            this.SearchImageList.Images.SetKeyName(1, "arrow_down_green.png");
            this.SearchImageList.Images.SetKeyName(2, "arrow_up_green.png");
            // 
            // panel1
            // 
            this.panel1.BorderColor = System.Drawing.Color.DarkGray;
            this.panel1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Left;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new System.Drawing.Point(1, 468);
            this.panel1.Name = "panel1";
            this.panel1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.panel1.Size = new System.Drawing.Size(630, 35);
            this.panel1.TabIndex = 1;
            this.panel1.Visible = false;
            // 
            // SearchResultsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderColor = System.Drawing.Color.SteelBlue;
            this.Controls.Add(this.lvc_Results);
            this.Controls.Add(this.panel1);
            this.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Right;
            this.CornerRadius = 3;
            this.Name = "SearchResultsControl";
            this.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
            this.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right;
            this.Size = new System.Drawing.Size(632, 507);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Raised on every check toggle and when InitControl empties the list.
        /// </summary>
        public event EventHandler SelectionsChanged;

        private void lvc_Results_MouseUp(object sender, MouseEventArgs e)
        {
            // Only clicks on a row's image count; the clicked row is read from SelectedItems,
            // which OneClick activation with full-row select has already set.
            if ( lvc_Results.HitTest(e.X, e.Y).Location.ToString() == "Image") 
            {
                lvc_Results.BeginUpdate();

                //You clicked on the expand/collapse
                int selectedIndex = lvc_Results.SelectedItems[0].Index;
                SearchResult lviItem = (SearchResult)(lvc_Results.Items[selectedIndex].Tag);
                // Image 0 is the blank image and leaves the row alone; 1 marks a collapsed row and
                // 2 an expanded one.
                if (lvc_Results.Items[selectedIndex].ImageIndex > 0)
                {
                    // it has got a expand/collapse image
                    if (lvc_Results.Items[selectedIndex].ImageIndex == 2)
                    {
                        // collapse it and remove subordinate items
                        lvc_Results.Items[selectedIndex].ImageIndex = 1;
                        // Items.Find matches item names against the file path, so every row with
                        // that key except the clicked one is removed.
                        foreach (ListViewItem lvi in lvc_Results.Items.Find(lviItem.FilePath,false))
                        {
                            if (lvi.Index != selectedIndex)
                            {
                                // Removing a row above the clicked one shifts it up: clicked at 5
                                // with a version at 2 removed, the clicked row is now at 4, so
                                // later Items[selectedIndex] calls still reach it.
                                if (lvi.Index < selectedIndex)
                                {
                                    selectedIndex--;
                                }
                                lvi.Remove();
                            }
                        }
                        lvc_Results.Groups.Remove(lvc_Results.Groups[lviItem.FilePath]);

                        lvc_Results.Items[selectedIndex].ToolTipText = lsShowVersions;
                        // Returns the row to its ungrouped form: file name as text and the
                        // other-versions count in column 1.
                        lvc_Results.Items[selectedIndex].Group = null;
                        lvc_Results.Items[selectedIndex].Text = lviItem.FileName;
                        lvc_Results.Items[selectedIndex].SubItems[1].Text = lviItem.OtherVersionsCount.ToString();
                        lvc_Results.Items[selectedIndex].ImageIndex = 1;
                        
                    }
                    else
                    {
                        // Collects the controller's other versions that share the clicked row's
                        // file path.
                        List<SearchResult> ol = controller.SearchResultData.OtherVersionsList.FindAll(
                            delegate(SearchResult r)
                            {
                                return r.FilePath == lviItem.FilePath;
                            });
                        lvc_Results.Items[selectedIndex].SubItems[1].Text = "->";
                        lvc_Results.Items[selectedIndex].ImageIndex = 2;
                        lvc_Results.Items[selectedIndex].Text = PathBasedRestorer.GetFileVersionName(lviItem.FilePath, 0);
                        lvc_Results.Items[selectedIndex].ToolTipText = lsHideVersions;
                        // The count adds one for the clicked row itself, so two other versions
                        // show as 3.
                        lvc_Results.Groups.Add(lviItem.FilePath, string.Format(lsGroupName, lviItem.FileName, ol.Count + 1));
                        lvc_Results.Items[selectedIndex].Group = lvc_Results.Groups[lviItem.FilePath];
                        SearchResultListViewItem lvi;

                        // Each other version becomes a new row in the same group, keyed by path,
                        // so a later collapse finds and removes it.
                        foreach (SearchResult r in ol)
                        {
                            lvi = new SearchResultListViewItem(r);
                            lvi.Group = lvc_Results.Groups[lviItem.FilePath];
                            lvc_Results.Items.Add(lvi);
                        }

                    }
                }
                lvc_Results.EndUpdate();
            }
        }

        private void controller_repositoryUpdated(object sender, System.EventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Same UI-thread hand-off as the results handler, then the list is reset.
                this.Invoke(new EventHandler(controller_repositoryUpdated), new object[] { sender, e });
                return;
            }
            InitControl();
        }

        // Used for updating selections when items are checked or unchecked.
        private void lvc_Results_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Fires for every check toggle; DisplayPage detaches this handler while it refills the
            // list.
            if (SelectionsChanged != null)
            {
                SelectionsChanged(this, new System.EventArgs());
            }
        }
    }
}

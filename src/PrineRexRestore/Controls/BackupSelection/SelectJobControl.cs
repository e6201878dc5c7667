using System;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;

namespace PrineRexRestore.Controls.BackupSelection
{
    /// <summary>
    /// The backups loaded, by job and then by date (newest first); picking a backup opens it in
    /// the browse view.
    /// </summary>
    public class SelectJobControl : UserControl
    {
        private readonly TreeView jobTree = new TreeView();
        private SelectJobController controller;

        [LocalizedSetting]
        static string lsNoBackupsLoaded = "No backups loaded";

        public SelectJobControl()
        {
            jobTree.Dock = DockStyle.Fill;
            jobTree.BorderStyle = BorderStyle.None;
            jobTree.HideSelection = false;
            jobTree.AfterSelect += jobTree_AfterSelect;
            Controls.Add(jobTree);
        }

        public SelectJobController Controller
        {
            get { return controller; }
            set
            {
                controller = value;
                if (controller != null)
                {
                    controller.Data.repositoryUpdated += (sender, e) => Populate();
                    Populate();
                }
            }
        }

        private void Populate()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(Populate));
                return;
            }
            jobTree.BeginUpdate();
            jobTree.Nodes.Clear();
            foreach (var job in controller.Data.Catalogues.GroupBy(id => controller.Data.Metadata.GetMetadataByID(id).JobName))
            {
                TreeNode jobNode = jobTree.Nodes.Add(job.Key, job.Key);
                foreach (CatalogueID id in job)
                {
                    TreeNode backupNode = jobNode.Nodes.Add(controller.Data.Metadata.GetMetadataByID(id).JobRunTime.ToLocalTime().ToString("g"));
                    backupNode.Tag = id;
                }
            }
            if (jobTree.Nodes.Count == 0)
            {
                jobTree.Nodes.Add(lsNoBackupsLoaded);
            }
            jobTree.ExpandAll();
            jobTree.EndUpdate();
        }

        /// <summary>
        /// Picks the backup of the job run at that time.
        /// </summary>
        public void SelectJob(string jobName, DateTime jobRunTime)
        {
            foreach (TreeNode jobNode in jobTree.Nodes.Find(jobName, false))
            {
                foreach (TreeNode backupNode in jobNode.Nodes)
                {
                    CatalogueID id = (CatalogueID)backupNode.Tag;
                    if (controller.Data.Metadata.GetMetadataByID(id).JobRunTime == jobRunTime)
                    {
                        jobTree.SelectedNode = backupNode;
                        return;
                    }
                }
            }
        }

        private void jobTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CatalogueID id = e.Node.Tag as CatalogueID;
            if (id != null && controller != null)
            {
                controller.SelectBackup(id);
            }
        }
    }
}

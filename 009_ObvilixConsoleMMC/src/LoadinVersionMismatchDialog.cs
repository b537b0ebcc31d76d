/*
 * Shows, side by side, the loadins the console has and those the connected server reports, for one
 * server node and its LoadinVersionMismatchException. The constructor first builds a shared icon
 * list keyed by product id string. It then fills both lists, whose rows use the same key as
 * ImageKey, and formats the two description labels with the server's remote host. Loadins named in
 * the error are sorted first, and the other rows are grayed. GenerateErrorMessage turns the same
 * error into plain text and reads the labels after they have been formatted.
 */
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    internal partial class LoadinVersionMismatchDialog : CoreForm
    {
        private LoadinVersionMismatchException LoadinError { get; set; }
        private CoreServerNode Server { get; set; }

        private ConsoleSnapin SnapIn { get { return Server.SnapIn; } }
        private CoreServiceClient CoreClient { get { return Server.CoreService; } }

        public LoadinVersionMismatchDialog(CoreServerNode server, LoadinVersionMismatchException error)
        {
            InitializeComponent();

            this.Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");

            Server = server;
            LoadinError = error;

            PopulateLoadinIcons();
            GenerateDialog();
        }

        private static readonly int ProductColumnWidth = 160;
        private static readonly int VersionColumnWidth = 90;

        /// <summary>
        /// Builds a title line, then one line for each error formatted with display name, expected
        /// version and actual version, then the two label texts, separated by CRLF pairs. With no
        /// errors, only the title and the labels remain.
        /// </summary>
        public string GenerateErrorMessage()
        {
            string MismatchError = ConsoleResourceMgr.GetString("tag_lvmd_MisMatchDetailsTitle") + "\r\n\r\n";

            foreach (var error in LoadinError.Errors)
            {
                MismatchError += string.Format(ConsoleResourceMgr.GetString("tag_lvmd_MisMatchDetails") + "\r\n", error.Loadin.DisplayName, error.Expected, error.Actual);
            }

            MismatchError += "\r\n";
            MismatchError += label_Problem.Text;
            MismatchError += "\r\n\r\n";
            MismatchError += labelUpgradeCoreServer.Text;
           
            return MismatchError;
        }

        private void PopulateLoadinIcons()
        {
            // Replaces the designer's image list. Keys are product id strings so that
            // GenerateLoadinListViewItem can match rows by ImageKey. Only the console's loadins
            // add icons, so a loadin that only the server has gets no matching key.
            imageList_LoadinIcons = new ImageList();
            imageList_LoadinIcons.Images.Clear();

            foreach (var loadin in SnapIn.LoadinManager.Loadins)
            {
                // Takes the 16x16 product icon from the snap-in's shared small image list by
                // index.
                int imageIndex = SnapIn.GetLoadinImageIndex(loadin.ProductInfo.ProductId, "16x16ProductIcon");

                var smallImage = SnapIn.SmallImages[imageIndex];
                imageList_LoadinIcons.Images.Add(loadin.ProductInfo.ProductId.ToString(), smallImage);
            }

            listView_ConsoleLoadins.SmallImageList = imageList_LoadinIcons;
            listView_ServerLoadins.SmallImageList = imageList_LoadinIcons;
        }

        private void GenerateDialog()
        {
            PopulateLoadinListView(listView_ServerLoadins, CoreClient.LoadinManager);
            PopulateLoadinListView(listView_ConsoleLoadins, SnapIn.LoadinManager);

            // The label texts from resources serve as format strings filled with the server's
            // remote host; GenerateErrorMessage later copies the formatted text.
            label_Problem.Text = string.Format(label_Problem.Text, CoreClient.RemoteHost);
            labelUpgradeCoreServer.Text = string.Format(labelUpgradeCoreServer.Text, CoreClient.RemoteHost);

            // Grows the form 16 pixels for each row of the longer list. Example: 3 console rows
            // and 5 server rows add 80 pixels.
            int maxRows = Math.Max(listView_ConsoleLoadins.Items.Count, listView_ServerLoadins.Items.Count);
            this.Height += (16 * maxRows);
        }

        private void PopulateLoadinListView(ListView list, LoadinManager loadinManager)
        {
            string strProductColumn = ConsoleResourceMgr.GetString("tag_lvmd_Product");
            string strVersionColumn = ConsoleResourceMgr.GetString("tag_lvmd_Version");

            // Columns are rebuilt here with fixed widths of 160 and 90, replacing the designer's
            // columns.
            list.Columns.Clear();
            list.Items.Clear();
            list.Columns.Add(strProductColumn, ProductColumnWidth);
            list.Columns.Add(strVersionColumn, VersionColumnWidth);

            // OrderBy on a bool puts false first, so loadins with an entry in the error come
            // before the rest, and each group is sorted by display name. The core loadin is left
            // out.
            foreach (var loadin in loadinManager.LoadinInfo.OrderBy(loadin => IsLoadinMisMatched(loadin)).ThenBy(loadin => loadin.DisplayName))
            {
                if (!loadin.IsCoreLoadin)
                {
                    ListViewItem item = GenerateLoadinListViewItem(loadin);
                    list.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns true when the error list has no entry with this loadin's ProductId, so true
        /// marks a loadin the exception does not list.
        /// </summary>
        private bool IsLoadinMisMatched(LoadinInfo loadin)
        {
            return LoadinError.Errors.Where(data => { return data.Loadin.ProductId == loadin.ProductId; }).FirstOrDefault() == null;
        }

        private ListViewItem GenerateLoadinListViewItem(LoadinInfo loadin)
        {
            ListViewItem item = new ListViewItem();
            item.Text = loadin.DisplayName;
            item.ImageKey = loadin.ProductId.ToString();
            item.SubItems.Add(loadin.Version.ToString());

            if (IsLoadinMisMatched(loadin))
            {
                // Rows the exception does not list are grayed, leaving the listed ones in normal
                // color.
                item.ForeColor = System.Drawing.Color.FromKnownColor(KnownColor.GrayText);
            }

            return item;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Only closes the form; no DialogResult is set here.
            this.Close();
        }

    }
}

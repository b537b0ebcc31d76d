using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class AboutPropertiesControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label_Copyright;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label_VersionString;
        private System.Windows.Forms.Label label_CompanyName;
        private System.Windows.Forms.Label label_ProductName;
        private System.Windows.Forms.ListView listView_AboutLoadinDetails;
        private System.Windows.Forms.ColumnHeader columnHeader_LoadinName;
        private System.Windows.Forms.ColumnHeader columnHeader_Version;
        private System.Windows.Forms.ColumnHeader columnHeader_ExpiryDate;
        private System.Windows.Forms.Label label1;
        private ImageList imageList;

        /// <summary>
        /// Parameterless construction is private, so outside code has to pass the loadin manager
        /// and the product strings.
        /// </summary>
        private AboutPropertiesControl( ) {}
        public AboutPropertiesControl(LoadinManager loadins, string productName, string productVersion)
        {
            InitializeComponent();

            label_ProductName.Text = productName;
            label_CompanyName.Text = ConsoleConfig.AssemblyCompany;
            label_VersionString.Text = string.Format("{0}  {1}", ConsoleResourceMgr.GetString("tag_about_Version"), productVersion);
            label_Copyright.Text = ConsoleConfig.AssemblyCopyright;

            //Image Lists
            int ImageIndex = -1;
            // Counts the images already added to LoadinImages, so it always equals the index the
            // next added image will get.
            int LoadinImageCount = 0;
            ImageList LoadinImages = new ImageList();

            // Removes the rows InitializeComponent loaded from resources, so the list holds only
            // the loadins added below.
            listView_AboutLoadinDetails.Items.Clear();
            foreach (Obvilix.Console.SDK.Loadin loadin in loadins.Loadins)
            {
                // Skip the core loadin
                if (loadin == loadins.CoreLoadin) continue;

                // Reset for each loadin: -1 means no image, and the row keeps it if the loadin has
                // no icons or none of them yields a 16x16 size.
                ImageIndex = -1; //Set to No Image 
                if (loadin.ProductIcons != null)
                {
                    foreach (Obvilix.Console.SDK.IconInfo curImgInfo in loadin.ProductIcons)
                    {
                        // Asks for the 16x16 size of the icon. The size check keeps only an exact
                        // 16x16 result, and the first match ends the search. Example: loadins
                        // with, without and with an icon get indices 0, -1 and 1.
                        System.Drawing.Icon objIcon = new Icon(curImgInfo.icon, 16, 16);
                        if (objIcon.Size.Width == 16 && objIcon.Size.Height == 16)
                        {
                            LoadinImages.Images.Add(objIcon);
                            ImageIndex = LoadinImageCount;
                            LoadinImageCount++;
                            break;
                        }
                    }
                }
                    var loadinName = loadin.ProductInfo.DisplayName;
                    var version = loadin.ProductInfo.Version.ToString();
                    var expireDate = ConsoleResourceMgr.GetString("tag_apc_LoadinExpiresNever");
                    // Beta releases keep the tag_apc_LoadinExpiresNever default whatever their
                    // date. Other releases show a short date only when ExpiryDate has a positive
                    // tick count, so a default DateTime of zero ticks also keeps the default.
                    if (loadin.ProductInfo.ReleaseType != Obvilix.Console.SDK.EReleaseType.BETA_RELEASE)
                    {
                        if (loadin.ProductInfo.ExpiryDate.Ticks > 0)
                            expireDate = loadin.ProductInfo.ExpiryDate.ToShortDateString();
                    }

                    ListViewItem lvItem = new ListViewItem(new string[] { loadinName, version, expireDate }, ImageIndex);
                    listView_AboutLoadinDetails.Items.Add(lvItem);
            }

            // Replaces the designer's imageList, so the row image indices refer to the
            // LoadinImages built above.
            listView_AboutLoadinDetails.SmallImageList = LoadinImages;
        }

        /// <summary>
        /// Widens the version column by the expiry column's width and then removes the expiry
        /// column, so the total width is unchanged. It needs the expiry column still at index 2.
        /// After one call only two columns remain, so a second call would index past the end.
        /// </summary>
        public void HideExpiryDateColumn()
        {
            // Hide Expiry Date Column
            listView_AboutLoadinDetails.Columns[1].Width += listView_AboutLoadinDetails.Columns[2].Width;
            listView_AboutLoadinDetails.Columns.RemoveAt(2);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container, which holds the designer's image list, is disposed only on
            // an explicit dispose. LoadinImages is not in that container.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutPropertiesControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listView_AboutLoadinDetails = new System.Windows.Forms.ListView();
            this.columnHeader_LoadinName = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Version = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_ExpiryDate = new System.Windows.Forms.ColumnHeader();
            this.imageList = new ImageList(this.components);
            this.label_Copyright = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label_VersionString = new System.Windows.Forms.Label();
            this.label_CompanyName = new System.Windows.Forms.Label();
            this.label_ProductName = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.listView_AboutLoadinDetails);
            this.groupBox1.Controls.Add(this.label_Copyright);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.label_VersionString);
            this.groupBox1.Controls.Add(this.label_CompanyName);
            this.groupBox1.Controls.Add(this.label_ProductName);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listView_AboutLoadinDetails
            // 
            this.listView_AboutLoadinDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_LoadinName,
            this.columnHeader_Version,
            this.columnHeader_ExpiryDate});
            this.listView_AboutLoadinDetails.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listView_AboutLoadinDetails.Items"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listView_AboutLoadinDetails.Items1"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("listView_AboutLoadinDetails.Items2")))});
            resources.ApplyResources(this.listView_AboutLoadinDetails, "listView_AboutLoadinDetails");
            this.listView_AboutLoadinDetails.Name = "listView_AboutLoadinDetails";
            this.listView_AboutLoadinDetails.SmallImageList = this.imageList;
            this.listView_AboutLoadinDetails.UseCompatibleStateImageBehavior = false;
            this.listView_AboutLoadinDetails.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader_LoadinName
            // 
            resources.ApplyResources(this.columnHeader_LoadinName, "columnHeader_LoadinName");
            // 
            // columnHeader_Version
            // 
            resources.ApplyResources(this.columnHeader_Version, "columnHeader_Version");
            // 
            // columnHeader_ExpiryDate
            // 
            resources.ApplyResources(this.columnHeader_ExpiryDate, "columnHeader_ExpiryDate");
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "obvilix.ico");
            // 
            // label_Copyright
            // 
            resources.ApplyResources(this.label_Copyright, "label_Copyright");
            this.label_Copyright.Name = "label_Copyright";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label_VersionString
            // 
            resources.ApplyResources(this.label_VersionString, "label_VersionString");
            this.label_VersionString.Name = "label_VersionString";
            // 
            // label_CompanyName
            // 
            resources.ApplyResources(this.label_CompanyName, "label_CompanyName");
            this.label_CompanyName.Name = "label_CompanyName";
            // 
            // label_ProductName
            // 
            resources.ApplyResources(this.label_ProductName, "label_ProductName");
            this.label_ProductName.Name = "label_ProductName";
            // 
            // AboutPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "AboutPropertiesControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

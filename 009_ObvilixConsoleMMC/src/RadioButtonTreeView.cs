/*
 * Makes a two-level tree act as groups of radio buttons: each level-0 node is a group, and its
 * level-1 children are the options. A click on a child's image, Space on the selected child, or
 * SetSelectedNodeInGroup checks that child and sets its image index to 1.
 * RemoveSelectionFromOtherChilds then unchecks its siblings and sets their image index to 0.
 * GetSelectedNodeInGroup reads the checked flag back, so an ImageList with images at index 0 and 1
 * is expected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    class RadioButtonTreeView : TreeView
    {
        private Font tagFont = new Font("Helvetica", 8, FontStyle.Bold);

        public bool UseCustomImageList { get; set; }

        #region Constructor
        public RadioButtonTreeView()
        {
            // Owner-draw text mode raises DrawNode for each node, and the handler hands every draw
            // back to the default renderer.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            DrawNode += new DrawTreeNodeEventHandler(RadioTreeView_DrawNode);
            MouseDown += new MouseEventHandler(RadioTreeView_MouseDown);
            KeyDown += new KeyEventHandler(RadioTreeView_KeyDown);
            UseCustomImageList = false;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The bold font holds a GDI handle, so it is released on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
                tagFont.Dispose();
            base.Dispose(disposing);
        }

        #endregion


        #region Events
        private void RadioTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            e.DrawDefault = true;
        }
        private void RadioTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            // GetNodeAt gives null over empty space; NodeBounds then returns an empty rectangle,
            // whose Contains is false.
            TreeNode node = GetNodeAt(e.X, e.Y);
            // Only a click on the image area left of the label changes the radio state.
            if (NodeBounds(node).Contains(e.X, e.Y))
            {
                SelectedNode = node;
                if (SelectedNode.Level == 1)
                {
                    SelectedNode.Checked = true;
                    SelectedNode.ImageIndex = 1;
                    SelectedNode.SelectedImageIndex = 1;
                    RemoveSelectionFromOtherChilds(SelectedNode);
                }
            }
        }
        private void RadioTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Space is the keyboard counterpart of clicking the image.
            if (e.KeyCode != Keys.Space)
                return;

            if (SelectedNode != null && SelectedNode.Level == 1)
            {
                SelectedNode.Checked = true;
                SelectedNode.ImageIndex = 1;
                SelectedNode.SelectedImageIndex = 1;
                RemoveSelectionFromOtherChilds(SelectedNode);
            }
        }
        #endregion

        #region Private
        private bool IsNodeSelected(TreeNode node)
        {
            return ((node.Level == 1) && node.Checked);
        }
        /// <summary>
        /// A level-0 group has no radio siblings, so it returns at once. BeginUpdate and EndUpdate
        /// wrap the loop so that the tree repaints once, not once per sibling.
        /// </summary>
        private void RemoveSelectionFromOtherChilds(TreeNode node)
        {
            if (node.Level == 0) //if it is  group  node
                return;

            TreeNodeCollection nodes = Nodes; //get top level child nodes
            BeginUpdate(); //Prevent node updates till call to EndUpdate()

            for (int i = 0; i < node.Parent.Nodes.Count; i++)
            {
                if (!node.Parent.Nodes[i].Equals(node))
                {
                    //alert the node that it is not checked and remove foreground color
                    node.Parent.Nodes[i].Checked = false;
                    node.Parent.Nodes[i].ImageIndex = 0;
                    node.Parent.Nodes[i].SelectedImageIndex = 0;
                }
            }
            EndUpdate(); //undo BeginUpdate()
        }

        /// <summary>
        /// Finds the image rectangle from the text bounds. The width first becomes the height; if
        /// the node has an image, the rectangle shifts left by the image width. Example: text X=40,
        /// height 16 and a 16-pixel image give X=24, width 16.
        /// </summary>
        private Rectangle NodeBounds(TreeNode node)
        {
            if (node == null)
            {
                return new Rectangle();
            }

            // Set the node bounds
            Rectangle nodebounds = node.Bounds;

            // Allow for the height of the image
            nodebounds.Width = nodebounds.Height;

            // Does the node have an image?
            if (node.ImageIndex >= 0)
            {
                Image im = node.TreeView.ImageList.Images[node.ImageIndex];
                nodebounds.X -= im.Width;
                nodebounds.Width = im.Width;
            }

            return nodebounds;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            ResumeLayout(false);
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns null for a non-group node or when no child is checked; if several are checked,
        /// the first one wins.
        /// </summary>
        public TreeNode GetSelectedNodeInGroup(TreeNode groupParentNode)
        {
            if (groupParentNode.Level != 0)
                return null;

            TreeNode selectedNode = null;
            foreach (TreeNode node in groupParentNode.Nodes)
            {
                if (IsNodeSelected(node))
                {
                    selectedNode = node;
                    break;
                }
            }

            return selectedNode;
        }
        public void SetSelectedNodeInGroup(TreeNode groupParentNode, TreeNode childNode)
        {
            if (groupParentNode == null || childNode == null)
                throw new Exception("Parent or Child node cannot be null");

            if (groupParentNode.Level != 0)
                throw new Exception("Parent node must be at level 0.");

            if (childNode.Level != 1)
                throw new Exception("Child node must be at level 1.");

            bool bSuccess = false;
            // Passing the level checks does not prove that the child belongs to this parent, so
            // the parent's nodes are scanned; if no match is found, an exception is thrown.
            foreach (TreeNode node in groupParentNode.Nodes)
            {
                if (node.Equals(childNode))
                {
                    childNode.ImageIndex = 1;
                    childNode.SelectedImageIndex = 1;
                    childNode.Checked = true;
                    RemoveSelectionFromOtherChilds(childNode);
                    bSuccess = true;
                    break;
                }
            }
            if(!bSuccess)
                throw new Exception("Invalid node. Input node must a child of parent node.");
        }
        #endregion
        

    }
}

/*
 * Tells the user which loadins a server runs in a newer version than expected, taking a map of
 * LoadinVersionMismatchException by server node. GenerateDialog fills the list box and, through
 * GetUpatedProductsNameList, fills m_updatedLoadinsInfoDict. The constructor then calls
 * SetCoreServerDisconnectDuetoLoadinVersionMismatch, which reads that dictionary to flag connected
 * server nodes holding an older copy of any of those loadins, so the two calls must stay in this
 * order. One of two reason labels is shown, chosen by the root node's server count. OK deletes the
 * loadin cache file if present and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    internal partial class LoadinVersionUpdatedDiaolg : CoreForm
    {
        #region Members
        ConsoleRootNode ConsoleRootNode { get; set; }
        Dictionary<CoreServerNode, LoadinVersionMismatchException> ServerLoadinVersionMismatchExDict { get; set; }
        /// <summary>
        /// Trace source that button_OK_Click uses to log a failed cache file delete.
        /// </summary>
        protected Tracing m_tracer = new Tracing("CoreConsole", "LoadinVersionUpdatedDiaolg");
        /// <summary>
        /// Maps each product id to the loadin info kept for it from the errors; null until
        /// GetUpatedProductsNameList runs.
        /// </summary>
        Dictionary<ProductId, LoadinInfo> m_updatedLoadinsInfoDict { get; set; }
       
        #endregion
        
        #region Constructor
        public LoadinVersionUpdatedDiaolg(ConsoleRootNode rootNode, Dictionary<CoreServerNode, LoadinVersionMismatchException> serverLoadinVersionMismatchExcict)
        {
            InitializeComponent();
            this.ConsoleRootNode = rootNode;
            this.ServerLoadinVersionMismatchExDict = serverLoadinVersionMismatchExcict;
            // Both reason labels start hidden and share one location, so GenerateDialog can show
            // exactly one of them in the same spot.
            this.labelReason1.Visible = false;
            this.labelReason2.Visible = false;
            this.labelReason2.Location = this.labelReason1.Location;
            GenerateDialog();
            SetCoreServerDisconnectDuetoLoadinVersionMismatch();
            
        }
        #endregion

        #region Methods

        private void GenerateDialog()
        {
            bool resonflag = true;
            var serverList = new List<string>();
            var updatedProuctList = new List<string>();
            // Names of every server in the map, whether or not it contributed an updated loadin.
            serverList = ServerLoadinVersionMismatchExDict.Keys.Select(key => key.DisplayName).ToList();
            updatedProuctList = GetUpatedProductsNameList();            
            if (updatedProuctList != null)
            {
                foreach (var item in updatedProuctList)
                {
                    this.listBoxLoadins.Items.Add(item);
                }
            }

            // The server count is read under the node list lock. More than one node selects
            // labelReason2; otherwise labelReason1 is used.
            lock (this.ConsoleRootNode.ServerNodes)
            {
                if (this.ConsoleRootNode.ServerNodes.Count > 1)
                {
                    resonflag = false;
                }
            }
            // Example: servers A and B give "A, B" as {0} in the chosen label's format string.
            var serverNames = string.Join(", ", serverList.ToArray());
            if (resonflag == true)
            {
                labelReason1.Visible = true;
                labelReason1.Text = string.Format(labelReason1.Text, serverNames);
            }
            else
            {
                labelReason2.Visible = true;
                labelReason2.Text = string.Format(labelReason2.Text, serverNames);
            }
           
        }

        private List<string> GetUpatedProductsNameList()
        {
            // Recreated on each call, so a repeated call rebuilds it from the map rather than
            // adding to it.
            m_updatedLoadinsInfoDict = new Dictionary<ProductId, LoadinInfo>();
            List<string> updatedProuctList = new List<string>();
            foreach (var serverLoadinVersionMismatchEx in ServerLoadinVersionMismatchExDict)
            {
                foreach (var productEx in serverLoadinVersionMismatchEx.Value.Errors)
                {
                    // Keeps only non-core loadins whose actual version is newer than the expected
                    // one; errors with an older or equal actual version are ignored.
                    if (!productEx.Loadin.IsCoreLoadin && productEx.Expected < productEx.Actual)
                    {
                        // Product ids are deduplicated across servers, and the first error seen
                        // for an id is stored as it is.
                        if (!m_updatedLoadinsInfoDict.ContainsKey(productEx.Loadin.ProductId))
                        {
                            m_updatedLoadinsInfoDict.Add(productEx.Loadin.ProductId, productEx.Loadin);
                        }
                        else
                        { if (m_updatedLoadinsInfoDict[productEx.Loadin.ProductId].Version < productEx.Actual)
                        {
                            // A duplicate product id replaces the stored entry only when the
                            // stored loadin's Version is below this error's Actual. Example:
                            // stored 2.1 and actual 2.3 swaps in this error's loadin. On a tie,
                            // the entry already stored stays.
                            m_updatedLoadinsInfoDict[productEx.Loadin.ProductId] = productEx.Loadin;
                        }
                            
                        }
                    }
                }
            }
            // With no updated loadins, an empty list is returned, not null.
            if (m_updatedLoadinsInfoDict.Count > 0)
            {
                updatedProuctList = m_updatedLoadinsInfoDict.Values.Select(value => value.DisplayName).ToList();
            }
            return updatedProuctList;
        }

        /// <summary>
        /// Marks for disconnection every connected server node which runs a lower version
        /// of one of the updated loadins.
        /// </summary>
        private void SetCoreServerDisconnectDuetoLoadinVersionMismatch()
        {
            // Does nothing when no loadin was found to be updated, including when the dictionary
            // is empty.
            if (m_updatedLoadinsInfoDict != null && m_updatedLoadinsInfoDict.Count > 0)
            {
                List<CoreServerNode> serverNodes = null;
                lock (ConsoleRootNode.ServerNodes)
                {
                    // Only the list reference is taken under the lock; the filtering below reads
                    // that same list.
                    serverNodes = ConsoleRootNode.ServerNodes;
                }
                List<CoreServerNode> coreServerlistToDisconnect = new List<CoreServerNode>();
                if (serverNodes != null)
                {
                    foreach (var updatedLoadinsInfo in m_updatedLoadinsInfoDict)
                    {
                        // A node qualifies when its service is non-null and connected, has this
                        // loadin, and runs a version of it below the stored one. A node that is
                        // lower in several loadins is added once for each of them.
                        var SpecificLoadinVersionlowerServerNodesList = serverNodes.Where(node => node.CoreService != null && node.CoreService.Connected &&
                                                                                node.CoreService.LoadinManager.HasLoadin(updatedLoadinsInfo.Key) &&
                                                                                node.CoreService.LoadinManager.FindLoadinInfo(updatedLoadinsInfo.Key).Version < updatedLoadinsInfo.Value.Version).ToList();
                        if (SpecificLoadinVersionlowerServerNodesList.Any())
                            coreServerlistToDisconnect.AddRange(SpecificLoadinVersionlowerServerNodesList);
                    }
                }

                if (coreServerlistToDisconnect != null && coreServerlistToDisconnect.Count > 0)
                {
                    foreach (var coreServerNode in coreServerlistToDisconnect)
                    {
                        // Only the flag is set here; this class does not disconnect anything.
                        coreServerNode.DisconnectDuetoLoadinVersionMismatch = true;
                    }
                }
            }  
        }

       
        #endregion

        #region Control Events

        private void button_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // Deletes the loadin cache file if it exists. Any exception is traced and not
                // rethrown, so the dialog closes either way.
                if (System.IO.File.Exists(ConsoleConstants.LoadinCacheFile))
                {
                    System.IO.File.Delete(ConsoleConstants.LoadinCacheFile);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Error in 'LoadinVersionUpdatedDiaolg.OnFormClosing' while deleting product cache file.", ex);
            }
            this.Close();
        }

        #endregion
    }
}

/*
 * Lists the alerts whose model belongs to one product, named with that product's display name and
 * shown with its icon.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    class AlertsByProductScopeNode : AlertsByCategoryScopeNode
    {
        public AlertsByProductScopeNode(CoreServerNode serverNode, ProductInfo productInfo) 
            : base(ConsoleNode.AlertsByProduct, serverNode)
        {
            m_tracer.Assert(serverNode != null, "Must not construct AlertsByProductScopeNode with null serverNode.");
            m_tracer.Assert(productInfo != null, "Must not construct AlertsByProductScopeNode with null productInfo.");

            m_productInfo = productInfo;
        }

        private AlertsByProductScopeNode()
            : base(ConsoleNode.AlertsByProduct, null)
        {
            m_tracer.Assert(false, "AlertsByProductScopeNode: Must not use default constructor.");
        }

        public override bool AlertBelongsUnderNode(Alert alert)
        {
            // Matches on the product id inside the alert's model id. m_productInfo must be
            // non-null, as the constructor asserts.
            return alert.Info.ModelId.ProductId == m_productInfo.ProductId;
        }

        protected override void SetupScopeNode()
        {
            SetupScopeNode(m_productInfo.DisplayName, typeof(AlertsListView), Microsoft.ManagementConsole.StandardVerbs.None, needsRefresh: true );
        }

        protected override void SetupIcon()
        {
            // The icon index is looked up by the product id followed by ":16x16ProductIcon", and
            // the same index is passed for both arguments.
            int index = SnapIn.GetLoadinImageIndex(m_productInfo.ProductId.ToString()+":16x16ProductIcon");

            SetupIcon(index, index);
        }

        ProductInfo m_productInfo;
    }
}

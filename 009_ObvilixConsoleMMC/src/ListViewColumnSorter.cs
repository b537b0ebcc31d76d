using System;
using System.Collections;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Compares two list view items for sorting. 
    /// </summary>
    internal class ListViewColumnSorter : IComparer
    {
        private int           ColumnToSort;
        private SortOrder     OrderOfSort;
        private CaseInsensitiveComparer     ObjectCompare;

        /// <summary>
        /// Initializes a new instance of the Obvilix.Console.MMC.ListViewColumnSorter class.
        /// </summary>
        public ListViewColumnSorter()
        {
            // Defaults to column 1, the second column, because SubItems[0] holds the item's own
            // text. Every item must have more subitems than SortColumn, or Compare throws
            // ArgumentOutOfRangeException.
            ColumnToSort = 1;
            OrderOfSort = SortOrder.Ascending;
            ObjectCompare = new CaseInsensitiveComparer();
        }


		
		/// <summary>
		/// Compares the two objects of list view item.
		/// </summary>
		/// <returns>Less than zero if x is less than y. Zero if x equals y. 
		/// Greater than zero if x is greater than y.</returns>
		/// <param name="x"></param>
		/// <param name="y"></param>
        public int Compare(object x, object y)
        {
            int compareResult;
            ListViewItem listviewX, listviewY;
            
            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem)x;
            // Both arguments must be ListViewItem instances; any other type throws
            // InvalidCastException.
            listviewY = (ListViewItem)y;
            
            // Compare the two items
            compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
            
            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending order is the ascending result with its sign flipped.
                return (-compareResult);
            }
            else
            {
                // SortOrder.None makes every pair compare equal.
                return 0;
            }
        }


        
        /// <summary>
        /// Gets or sets column number to sort
        /// </summary>
        public int SortColumn
        {
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }
        /// <summary>
        /// Gets or sets the order of sorting to use (for example, ascending or descending).
        /// </summary>
        public SortOrder Order
        {
            set
            {
                OrderOfSort = value;
            }

            get
            {
                return OrderOfSort;
            }
}
    }
}

using System.Collections.Generic;
using BrightIdeasSoftware;

namespace RenvaVio.InfoListViewModel
{
    /// <summary>
    /// A list view row holding five text columns in items, read and written through Column1 to
    /// Column5.
    /// </summary>
    class InfoListViewItem
    {
        // There will always be 5 sub items and so the default is set to this number
        private const int DEFAULT_ITEM_COUNT = 5;

        // We show a list of more than one column, its column1..n
        public List<string> items = new List<string>();

        // Keep track of sub items
        public List<InfoListViewItem> subItems = new List<InfoListViewItem>();

        // Default constructor with initialisation of the default item count to empty strings
        public InfoListViewItem()
        {
            // All five slots are filled here so Column1 to Column5 always index inside the list.
            // The column properties never grow it.
            for ( int i = 0; i < DEFAULT_ITEM_COUNT; i++ )
                items.Add( string.Empty );
        }

        public string Column1
        {
            get { return items[ 0 ]; }
            set { items[ 0 ] = value; }
        }

        public string Column2
        {
            get { return items[ 1 ]; }
            set { items[ 1 ] = value; }
        }

        public string Column3
        {
            get { return items[ 2 ]; }
            set { items[ 2 ] = value; }
        }

        public string Column4
        {
            get { return items[ 3 ]; }
            set { items[ 3 ] = value; }
        }

        public string Column5
        {
            get { return items[ 4 ]; }
            set { items[ 4 ] = value; }
        }
    }
}

/*
 * Holds the header, text and footer that ToolTipExtra measures and draws for one control. The
 * constructors chain: three arguments call the one-argument form, which calls the empty one, so
 * any part not given stays an empty string.
 */
using System;

namespace RenvaVio.ToolTipModel
{
    public class ToolTipExtraItem
    {
        public String header = String.Empty;
        public String text = String.Empty;
        public String footer = String.Empty;

        public ToolTipExtraItem(){
        }

        /// <param name="textIn"></param>
        public ToolTipExtraItem(String textIn): this()
        {
            text = textIn;
        }
        
        /// <param name="headerIn"></param>
        /// <param name="textIn"></param>
        /// <param name="footerIn"></param>
        public ToolTipExtraItem(String headerIn, String textIn, String footerIn) : this(textIn)
        {
            header = headerIn;
            footer = footerIn;
        }
    }
}

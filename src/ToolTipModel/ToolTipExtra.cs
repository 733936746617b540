using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RenvaVio.ToolTipModel
{
    /// <summary>
    /// Owner-drawn tooltip that paints a header, a body text and a footer, separated by rules, for
    /// each control registered through SetToolTip.
    /// </summary>
    class ToolTipExtra : System.Windows.Forms.ToolTip
    {
        #region class variables
        //  create text items used in tooltip popups
        Font headerFont;
        Font textFont;
        Font footerFont;

        /// <summary>
        /// Gap in pixels above and below each separator line; the Popup size estimate must leave
        /// room for four of these gaps.
        /// </summary>
        const int LINE_SKIP_Y = 0x08;

        //  create a hashtable mapping text items to controls
        System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
        #endregion

        #region constructor(s)
        public ToolTipExtra()
        {
            //  set flag so that the tooltip will draw
            this.OwnerDraw = true;

            //  add event handlers
            Popup +=new PopupEventHandler(ToolTipExtra_Popup);
            // Popup sets the bubble size and Draw paints into it, so the layout in Draw has to fit
            // inside the size computed in Popup.
            Draw += new DrawToolTipEventHandler(ToolTipExtra_Draw);

            //  set flag to show tooltip even if the form is not active
            ShowAlways = true;
        }
        #endregion

        #region public functions

        /// <summary>
        /// Set up a tooltip for the passed control using the contents of the passed item
        /// </summary>
        /// <param name="control"></param>
        /// <param name="item"></param>
        public void SetToolTip(Control control, ToolTipExtraItem item)
        {
            //  set tooltip for control using text (so tooltip bubble comes up)
            base.SetToolTip(control, item.text);

            //  add item to mapping hashtable
            hashtable.Add(control, item);
        }

        /// <summary>
        /// Remove all tooltips from this tooltipextra object 
        /// </summary>
        /// <param name="control"></param>
        public void RemoveAll(Control control)
        {
            //  call original function
            base.RemoveAll();

            //  clear the control to element mapping hashtable
            hashtable.Clear();
        }
        #endregion

        #region private functions
        /// <summary>
        /// Works out the bubble size before it is shown; the item must already be registered, or
        /// the hashtable lookup returns null and reading its fields throws.
        /// </summary>
        private void ToolTipExtra_Popup(object sender, PopupEventArgs e)
        {
            //  create the fonts we will use
            CreateFonts();

            //  get the item of interest 
            ToolTipExtraItem item = (ToolTipExtraItem)hashtable[e.AssociatedControl];

            //  get the string sizes
            Size headerSize = GetTextSize(item.header, headerFont);
            Size textSize = GetTextSize(item.text, textFont);
            Size footerSize = GetTextSize(item.footer, footerFont);
            // One "WW" height is added as vertical padding around the three text blocks.
            Size paddingSize = GetTextSize("WW", textFont);

            //  get the maximum width
            int maxWidth = Math.Max(Math.Max(headerSize.Width, textSize.Width), footerSize.Width);

            //  get the height of all the strings
            int totalHeight = headerSize.Height + textSize.Height + footerSize.Height;

            // take into account padding
            totalHeight += paddingSize.Height;

            // take into account line height
            totalHeight += 4 * LINE_SKIP_Y;

            //  get the tooltip size
            Size tooltipSize = new Size(maxWidth, totalHeight);
            // Width is the widest of the three strings, each already widened by one "WW" in
            // GetTextSize to give the side margins.
            e.ToolTipSize = tooltipSize;

            //  destroy the fonts
            DestroyFonts();
        }

        /// <summary>
        /// Paints top to bottom: header, rule, text, rule, footer, moving topOffset down by each
        /// text height plus LINE_SKIP_Y on each side of every rule.
        /// </summary>
        private void ToolTipExtra_Draw(object sender, DrawToolTipEventArgs e)
        {
            Graphics graphics = e.Graphics;

            //  get the item of interest 
            ToolTipExtraItem item = (ToolTipExtraItem)hashtable[e.AssociatedControl];

            //  create the colours we will use
            Color colourWhite = Color.FromArgb(0xFE, 0xFF, 0xFF);
            // Background runs from near-white to light blue through a vertical gradient at 90
            // degrees.
            Color colourBlue = Color.FromArgb(0xCA, 0xDA, 0xEF);
            Color colourShadow = Color.FromArgb(0x76, 0x76, 0x76);
            Color colourText = Color.FromArgb(0x46, 0x46, 0x46);

            //  create the brushes and pens we will use
            var backgroundBrush = new LinearGradientBrush(e.Bounds, colourWhite, colourBlue, 90f);
            Brush textBrush = new SolidBrush(colourText);
            Brush shadowBrush = new SolidBrush(colourShadow);
            Pen backgroundPen = new Pen(shadowBrush);
            Pen shadowPen = new Pen(shadowBrush, 2.0f);

            //  create the fonts we will use
            CreateFonts();
            
            //  get the string sizes
            Size headerSize = GetTextSize(item.header, headerFont);
            Size textSize = GetTextSize(item.text, textFont);
            Size footerSize = GetTextSize(item.footer, footerFont);

            //  draw the background
            graphics.FillRectangle(backgroundBrush, e.Bounds);
            // Width and height are cut by one because DrawRectangle covers one extra pixel on the
            // right and bottom edges.
            graphics.DrawRectangle(backgroundPen, new Rectangle(e.Bounds.X , e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1));

            //  offsets for drawing
            int leftOffset = 6;
            int topOffset = 6;

            int leftPointX = e.Bounds.X + leftOffset;
            // Separator rules keep the same inset from both sides as the text.
            int rightPointX = e.Bounds.X + e.Bounds.Width - leftOffset;

            //  draw the header
            graphics.DrawString(item.header, headerFont, textBrush, new PointF(e.Bounds.X + leftOffset, e.Bounds.Y + topOffset));
            topOffset += headerSize.Height;

            topOffset += LINE_SKIP_Y;
            // Rules are drawn at topOffset with no e.Bounds.Y added; this matches the text
            // position only while the bounds start at zero.
            graphics.DrawLine(shadowPen, leftPointX, topOffset, rightPointX, topOffset);
            topOffset += LINE_SKIP_Y;

            //  draw the text
            graphics.DrawString(item.text, textFont, textBrush, new PointF(e.Bounds.X + leftOffset, e.Bounds.Y + topOffset));
            topOffset += textSize.Height;

            topOffset += LINE_SKIP_Y;
            graphics.DrawLine(shadowPen, leftPointX, topOffset, rightPointX, topOffset);
            topOffset += LINE_SKIP_Y;

            //  draw the footer
            graphics.DrawString(item.footer, footerFont, textBrush, new PointF(e.Bounds.X + leftOffset, e.Bounds.Y + topOffset));

            //  destroy the brushes and pens
            backgroundPen.Dispose();
            shadowPen.Dispose();
           
            backgroundBrush.Dispose();
            shadowBrush.Dispose();
            textBrush.Dispose();

            //  destroy the fonts
            DestroyFonts();
        }

        /// <summary>
        /// Create the fonts we are going to use in tooltips
        /// </summary>
        private void CreateFonts()
        {
            // Fonts are created for each popup or draw and released straight after, so no font
            // object is held between shows.
            headerFont = new Font(Control.DefaultFont, FontStyle.Bold);
            textFont = new Font(Control.DefaultFont, FontStyle.Regular);
            footerFont = new Font(Control.DefaultFont, FontStyle.Bold);
        }

        /// <summary>
        /// Destroy the fonts we are going to use in tooltips
        /// </summary>
        private void DestroyFonts()
        {
            // Fields are set to null after disposal so a disposed font is not picked up by
            // mistake.
            headerFont.Dispose();
            headerFont = null;

            textFont.Dispose();
            textFont = null;

            footerFont.Dispose();
            footerFont = null;
        }

        /// <summary>
        /// Get the size of the passed string using the passed font at runtime
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private Size GetTextSize(string text, Font font)
        {
            //  get actual size of passed string
            Size textSize = TextRenderer.MeasureText(text, font);

            //  get width it should be to accomodate padding
            Size paddedWidth = TextRenderer.MeasureText("WW", font);

            //  compensate actual width to accomodate padding
            textSize.Width += paddedWidth.Width;

            // Example: a string measuring 120 px wide, with "WW" measuring 24 px, gives 144 px.
            return textSize;
        }
        #endregion
    }
}

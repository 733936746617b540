using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenvaVio.ToolStripExtraModel
{
    //  class to implement toolbar button
    public class ButtonExtra : System.Windows.Forms.Button
    {
        #region class variables
        //  image for unresponsive state
        Bitmap unresponsiveImage;

        //  responsive flag
        bool responsive = true;
        #endregion
        #region constructor(s) / destructors(s)
        public ButtonExtra()
        {
        }

        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The faded image is made by this class from Image, so this class must dispose it;
                // the normal image belongs to the base Button.
                if (!ReferenceEquals(unresponsiveImage, null))
                {
                    unresponsiveImage.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region public properties
        /// <summary>
        /// When false, clicks are swallowed and the faded image is drawn, but the control stays
        /// enabled so it still gets the mouse events that drive tooltips.
        /// </summary>
        public bool Responsive
        {
            get
            {
                return (responsive);
            }
            set
            {
                bool before = responsive;
                responsive = value;
                // Repaints only on a real change, so setting the same value again costs nothing.
                if (responsive != before)
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Hides Button.Image so that each new image also rebuilds the faded copy used while not
        /// responsive.
        /// </summary>
        public new Image Image
        {
            get
            {
                return (base.Image);
            }
            set
            {
                base.Image = (value);
                if (!ReferenceEquals(unresponsiveImage, null))
                {
                    unresponsiveImage.Dispose();
                }
                if (ReferenceEquals(value, null))
                {
                    unresponsiveImage = null;
                }
                else
                {
                    // The cast requires the image to be a Bitmap; any other Image type throws
                    // here.
                    unresponsiveImage = CreateFadedCopy((Bitmap)base.Image);
                }
            }
        }
        #endregion

        #region overrides
        //  Click handler
        protected override void OnClick(EventArgs e)
        {
            if (Responsive)
            {
                base.OnClick(e);
            }
        }

        //  Paint handler
        //  if Responsive we use the base function
        //  if notResponsive, we just draw ourselves
        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (!Responsive)
            {
                // The base paint runs first and is then painted over, so only the background fill
                // and the faded image stay visible.
                base.OnPaint(pevent);

                //  create a background fill brush
                var backgroundBrush = new SolidBrush(SystemColors.Control);

                //  fill the backbround
                pevent.Graphics.FillRectangle(backgroundBrush, ClientRectangle);

                //  dispose of the backbround brush
                backgroundBrush.Dispose();

                //  paint the faded image
                if (!ReferenceEquals(unresponsiveImage, null))
                {
                    Size borderSize = SystemInformation.BorderSize;
                    // Centres the image in the client area and shifts it by the system border
                    // size. Example: a 34 px button with a 24 px image and a 1 px border gives an
                    // offset of 5 + 1 = 6.
                    Rectangle imageRect = new Rectangle((ClientRectangle.Width - unresponsiveImage.Width) / 2 + borderSize.Width,
                        (ClientRectangle.Height - unresponsiveImage.Height) / 2 + borderSize.Height,
                        unresponsiveImage.Width, unresponsiveImage.Height);

                    pevent.Graphics.DrawImageUnscaled(unresponsiveImage, imageRect);
                }
            }
            else
            {
                //  paint the standard buttons
                base.OnPaint(pevent);
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Create a half-transparent copy of the passed source
        /// Used to fade toolbar images when we are unresponsive
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected Bitmap CreateFadedCopy(Bitmap source)
        {
            Bitmap bitmap;

            //  create a target bitmap to use for the image
            bitmap = new Bitmap(source.Width, source.Height);

            //  step thru all bitmap pixels...
            for (int y = 0; y < bitmap.Height; y++)
            {
                // GetPixel and SetPixel are slow for each pixel, but this runs only when Image is
                // assigned, not on every paint.
                for (int x = 0; x < bitmap.Width; x++)
                {
                    //  get the pixel from the image
                    Color pixel = source.GetPixel(x, y);

                    //  transparent
                    if (pixel == Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF))
                    {
                        // Fully transparent white pixels are copied unchanged; all other pixels
                        // keep their colour and lose half their alpha, so 255 becomes 127.
                        bitmap.SetPixel(x, y, pixel);
                    }
                    else
                    {
                        //  halve the alpha of the pixel
                        bitmap.SetPixel(x, y, Color.FromArgb(pixel.A / 2, pixel.R, pixel.G, pixel.B));
                    }
                }
            }

            return bitmap;
        }
        #endregion
    }
}

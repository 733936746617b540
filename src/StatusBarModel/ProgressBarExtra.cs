/*
 * Draws a progress bar by hand: a one-pixel border inset from the edge, a fill in BarColour sized
 * by where Value lies between Minimum and Maximum, and the rest in the system control colour. A
 * child label centred over the bar shows a percentage, the raw value or nothing, and its text is
 * set while painting, not in the setters. Each numeric or mode setter calls Refresh, so the bar
 * and label redraw at once. BarColour only invalidates, so its repaint waits for the next paint
 * message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenvaVio.StatusBarModel
{
    public partial class ProgressBarExtra : UserControl
    {
        #region constructor(s)
        public ProgressBarExtra()
        {
            InitializeComponent();
            // Repaints the whole control on resize; without it only newly exposed strips are
            // painted and the bar would not follow the new width.
            ResizeRedraw = true;
        }
        #endregion
       
        #region overrides
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = ClientRectangle;
            // The border sits 2 pixels inside the client area, and the bar area 2 pixels inside
            // that.
            rect.Inflate(-2, -2);

            ControlPaint.DrawBorder(e.Graphics,
                                rect,
                                SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Solid,
                                SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Solid,
                                SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Solid,
                                SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Solid);

            SolidBrush barBrush = new SolidBrush(barColour);
            SolidBrush backBrush = new SolidBrush(SystemColors.Control);

            Rectangle barRect = rect;
            barRect.Inflate(-2, -2);
            Rectangle spaceRect = barRect;
            
            // Example: Minimum 0, Maximum 200, Value 50 gives progress 25.0; with an inner width
            // of 100 the bar is 25 pixels wide and the space rectangle starts 25 pixels in with
            // width 75. The int cast truncates, so a partial pixel stays unfilled.
            double progress = (value - minimum) * 100.0 / (maximum - minimum);
            int barWidth = (int)(barRect.Width * progress / 100.0);
            barRect.Width = barWidth;
            spaceRect.Width -= barWidth;
            spaceRect.X += barWidth;

            e.Graphics.FillRectangle(barBrush, barRect);
            e.Graphics.FillRectangle(backBrush, spaceRect);
            barBrush.Dispose();
            backBrush.Dispose();
           
            //  respond to different number modes
            switch (numberMode)
            {
                case (ENumberMode.ENM_NONE):
                {
                    label.Text = "";
                    break;
                }

                // A progress of 99.9 shows as 99%, since the cast drops the fraction.
                case (ENumberMode.ENM_PERCENTAGE):
                {
                    // Shows the filled part of the range as a whole percentage.
                    label.Text = ((int)progress).ToString() + "%";
                    break;
                }

                case (ENumberMode.ENM_NUMBER):
                {
                    label.Text = value.ToString();
                    break;
                }

                // Any other enum value leaves the label text as the previous paint left it.
                default:
                {
                    return;
                }
            }
        }
        #endregion

        #region public properties
        public ENumberMode NumberMode
        {
            get
            {
                return numberMode;
            }
            set
            {
                numberMode = value;
                Refresh();
            }
        }

        public int Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
                Refresh();
            }
        }

        public int Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
                Refresh();
            }
        }

        public int Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                Refresh();
            }
        }

        public Color BarColour
        {
            get
            {
                return (barColour);
            }
            set
            {
                barColour = value;
                Invalidate();
            }
        }
        #endregion

        #region class variables
        private int minimum = 0;
        private int maximum = 100;
        private int value;

        ENumberMode numberMode = ENumberMode.ENM_PERCENTAGE;

        Color barColour = SystemColors.GradientActiveCaption;

        public enum ENumberMode
        {
            ENM_NONE = 0,
            ENM_PERCENTAGE = 1,
            ENM_NUMBER = 2,

            /// <summary>
            /// ENM_MIN equals ENM_NONE and ENM_MAX equals ENM_NUMBER, so OnPaint's switch treats
            /// them as those modes.
            /// </summary>
            ENM_MIN = 0,
            ENM_MAX = 2
        }
        #endregion
        #region destructor
        //  clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

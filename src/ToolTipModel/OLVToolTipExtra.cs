/*
 * Subclasses the BrightIdeasSoftware tooltip control. Its constructor is empty and both overrides
 * only call the base, so it behaves as the base control does.
 */
using System;
using System.Windows.Forms;

namespace RenvaVio.ToolTipModel
{
    class OLVToolTipExtra : BrightIdeasSoftware.ToolTipControl
    {
        #region constructor(s)
        public OLVToolTipExtra()
        {
        }
        #endregion

        #region private functions
        protected override void OnPop(EventArgs e)
        {
            base.OnPop(e);
        }

        protected override void OnShowing(BrightIdeasSoftware.ToolTipShowingEventArgs e)
        {
            base.OnShowing(e);
        }
        #endregion
    }
}

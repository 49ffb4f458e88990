/*
 * A text box that edits a slider's value in place. Its text is parsed as a number, mapped through
 * the slider's UnLabelFunction when one is set, and applied with SetValue when the box is
 * validated or loses focus. Text that fails to parse leaves the slider value unchanged. Enter
 * hands focus back to the slider and hides the box, which commits the edit through the lost-focus
 * path.
 */
using System;

using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// This is a hack. For some reason, the ENTER key doesn't generate an OnKeyPress event,
    /// hence overriding IsInputChar so that it returns true for the ENTER key.
    /// </summary>
    public class KTextSliderControl : TextBox
    {
        private KSlider parentSlider;

        public KTextSliderControl()
        {
        }

         public KTextSliderControl(KSlider parent)
             : this()
        {
            this.parentSlider = parent;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override bool IsInputChar(char charCode)
        {
            if (charCode == '\n' || charCode == '\r')
            {
                return true;
            }
            return base.IsInputChar(charCode);
        }
        private void SetNewCurrentValueFromTextBox()
        {
            try
            {
                // A parse failure skips UnLabelFunction and SetValue.
                float val = float.Parse(this.Text);
                if (this.parentSlider.UnLabelFunction != null)
                    val = this.parentSlider.UnLabelFunction(val);
                this.parentSlider.SetValue(val); 
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        protected override void OnLostFocus(EventArgs e)
        {
           base.OnLostFocus(e);

           this.SetNewCurrentValueFromTextBox();
           this.Visible = false;
         }
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
            this.SetNewCurrentValueFromTextBox();
        }
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            this.Visible = false;
        }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.KeyCode == Keys.Enter)
        {
            // Moving focus to the slider makes this box lose focus, which applies the typed value
            // before it is hidden.
            parentSlider.Focus();
            this.Visible = false;
            e.Handled = true;
        }
    }
    }
}

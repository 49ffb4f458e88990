using System;
using System.Windows.Forms;

namespace ZaltaNix
{
  public class NumberBox : TextBox
  {
    public NumberBox()
    {
    }

    public NumberBox(int val)
    {
      Text = val.ToString();	
    }

    /// <summary>
    /// The last accepted number. Text that fails parsing or the limits is reset to it; a number
    /// still being typed is reset to it when the box is left.
    /// </summary>
    private int prevVal;
      
    public bool AllowNegative
    {
      get { return allowNegative; }
      set { allowNegative = value; }
    }

    private bool allowNegative=false;

     public  int MinValue
    {
      get { return min; }
      set { min = value; }
    }

      private int min=int.MinValue;

    public  int MaxValue
    {
      get { return max; }
      set { max = value; }
    }

      private int max=int.MaxValue;

    public int Value
    {
      get 
      {
        try
        {
          return int.Parse(Text);
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        // Empty or non-numeric text, or text out of the Int32 range, reads as 0.
        return 0;
      }
      set
      {
        Text = value.ToString();	
      }
    }
 
      public event EventHandler NumberChanged;

    private void FireNumberChangedEvent()
    {
      if (NumberChanged != null)
      {
        NumberChanged(this, new EventArgs()); 
      }
    }


    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged (e);

        try
        {
          int val=int.Parse(this.Text);
          // Negative values need AllowNegative as well as MinValue, so a negative MinValue alone
          // does not allow them.
          bool valOK=((AllowNegative || val>=0)&&(val>=MinValue)&&(val<=MaxValue));
          if (valOK)
          {
            prevVal = val;
            FireNumberChangedEvent();
            return;

          }
          // A number still below MinValue, which more digits can raise to it, is being typed:
          // it stays as it is, not yet accepted, until the box is left.
          if (val>=0 && val<MinValue)
            return;
        }
        catch (FormatException)
        {
          // So does the minus sign that starts a negative number.
          if (AllowNegative && Text=="-")
            return;
        }
        catch (OverflowException)
        {
        }

        // Setting Text calls this handler again. That call parses prevVal, which normally passes
        // the checks, so the loop stops.
        Text = prevVal.ToString();
      }

    /// <summary>
    /// A number left unfinished, a lone minus sign or one still below MinValue, is reset to the
    /// last accepted number.
    /// </summary>
    protected override void OnLeave(EventArgs e)
    {
      base.OnLeave (e);
      if (Text=="-" || Value<MinValue)
        Text = prevVal.ToString();
    }

}
}

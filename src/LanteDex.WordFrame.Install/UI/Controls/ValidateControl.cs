using System.Drawing;
using System.Windows.Forms;

namespace LanteDex.WordFrame.Install.UI.Controls
{
  /// <summary>
  /// Background control to display on top of control while data on this control is invalid.
  /// </summary>
  internal class ValidateControl : UserControl
  {
    /// <summary>
    /// Alpha for the fill: 0 leaves the overlay fully see-through, 255 paints solid BackColor.
    /// </summary>
    private int opacity = 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidateControl"/> class.
    /// </summary>
    public ValidateControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Gets the create params.
    /// </summary>
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams parameters = base.CreateParams;
        // ORs the flag into the base styles so that the styles the base class set are kept.
        parameters.ExStyle |= 0x20;
        return parameters;
      }
    }

    /// <summary>
    /// Gets or sets the opacity.
    /// </summary>
    /// <value>The opacity.</value>
    public int Opacity
    {
      get 
      { 
        return opacity; 
      }
      set
      {
        // Valid range is 0 to 255. Color.FromArgb throws for other values, so a bad value surfaces
        // at the next paint.
        opacity = value;
        this.InvalidateEx();
      }
    }

    /// <summary>
    /// Paints the background with the back color at the current opacity.
    /// </summary>
    /// <param name="e">Paint event args</param>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // For example, Opacity 128 on the default black BackColor gives a half-dark fill.
      Color color = Color.FromArgb(Opacity, this.BackColor);
      using (SolidBrush brush = new SolidBrush(color))
        e.Graphics.FillRectangle(brush, e.ClipRectangle);
    }

    /// <summary>
    /// Invalidates the parent area covered by this control.
    /// </summary>
    protected void InvalidateEx()
    {
      // Without a parent there is nothing underneath to redraw, so setting Opacity before the
      // control is added only stores the value.
      if (Parent == null)
        return;
      // Location is in parent coordinates, so this rectangle is exactly the area the overlay
      // covers in the parent. Passing true also invalidates the parent's children, so what lies
      // underneath is repainted before the new fill.
      Rectangle bounds = new Rectangle(this.Location, this.Size);
      this.Parent.Invalidate(bounds, true);
    }

    #region Component Initialization code

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.BackColor = Color.Black;
      this.Name = "ValidateControl";
      this.ResumeLayout(false);
    }

    #endregion
  }
}

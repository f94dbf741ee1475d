/*
 * Shows one preset as a single owner-drawn list entry: a bold orange title above a wrapped black
 * description, on a pale background with a light grey border. Setting Preset replaces the items
 * with one placeholder, which makes the list measure and paint again. The measure handler sizes
 * that entry from the preset's text, and the draw handler paints it. The control owns both fonts
 * and frees them in Dispose.
 */
using System.Drawing;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IO;

namespace LanteDex.WordFrame.Install.UI.Controls
{
    /// <summary>
    /// A listbox to display local presets on the install form.
    /// </summary>
    internal class LocalPresetListBox : ListBox
    {
        #region Fields

        public LocalInstallPresetInfo preset;
        private readonly Font titleFont;
        private readonly Font descriptionFont;
        private readonly int leftMargin;
        private readonly int topMargin;
        private readonly int distance;

        #endregion

        #region Properties

        public LocalInstallPresetInfo Preset
        {
            get { return preset; }
            set
            {
                preset = value;
                Enabled = false;
                Items.Clear();
                // The value 1 is only a placeholder; both handlers read the preset field, never
                // the item itself.
                Items.Add(1);
                Enabled = true;
            }
        }

        #endregion
        
        #region Constructors

        public LocalPresetListBox()
        {
            titleFont = new Font("Arial", 10, FontStyle.Bold);
            descriptionFont = new Font("Arial", 10, FontStyle.Regular);
            leftMargin = 8;
            topMargin = 10;
            distance = 20;

            // Owner drawing is switched on only outside the designer, and both handlers also
            // return early in design mode.
            if (!DesignMode)
                DrawMode = DrawMode.OwnerDrawVariable;

            MeasureItem += MeasureItemInternal;
            DrawItem += DrawItemInternal;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                titleFont.Dispose();
                descriptionFont.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        private void MeasureItemInternal(object sender, MeasureItemEventArgs e)
        {
            if (DesignMode)
                return;

            var gfx = e.Graphics;

            var title = preset.Name;
            var description = preset.Description;

            // Only the width of this rectangle is used, to wrap the text: the client width less
            // the 16-pixel left indent.
            var rect = new Rectangle(leftMargin + 8, topMargin + distance, ClientSize.Width - leftMargin - 8, e.ItemHeight);

            var titleSize = gfx.MeasureString(title, titleFont, rect.Width,
                                              new StringFormat { FormatFlags = StringFormatFlags.FitBlackBox });
            var descriptionSize = gfx.MeasureString(description, descriptionFont, rect.Width,
                                                    new StringFormat { FormatFlags = StringFormatFlags.FitBlackBox });

            // Adds the margins, the title height, the description height and 16 pixels of padding,
            // truncating each text height. Example: a 16.7 px title and a 32.2 px description give
            // 10 + 20 + 16 + 32 + 16 = 94 pixels.
            e.ItemHeight = topMargin + distance + (int)titleSize.Height + (int)descriptionSize.Height + 8 + 8;
        }

        private void DrawItemInternal(object sender, DrawItemEventArgs e)
        {
            // With no preset or no item (index -1) there is nothing to paint.
            if (DesignMode || Preset == null || e.Index < 0)
                return;

            var title = preset.Name;
            var description = preset.Description;

            var gfx = e.Graphics;
            // The fill is inset by one pixel at the top and bottom, and the border is then drawn
            // over the full bounds.
            gfx.FillRectangle(Brushes.OldLace, e.Bounds.X, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height - 2);
            using (var pen = new Pen(Brushes.LightGray, .4f))
                gfx.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

            gfx.DrawString(title, titleFont, Brushes.Orange, e.Bounds.X + leftMargin + 8, e.Bounds.Y + topMargin);
            // The description starts 20 pixels below the title's top and wraps at the client width
            // less the 16-pixel indent.
            var rect = new Rectangle(e.Bounds.X + leftMargin + 8, e.Bounds.Y + topMargin + distance, ClientSize.Width - leftMargin - 8, ClientSize.Height);
            gfx.DrawString(description, descriptionFont, Brushes.Black, rect,
                           new StringFormat { FormatFlags = StringFormatFlags.FitBlackBox });

            e.DrawFocusRectangle();
        }

        #endregion
    }
}

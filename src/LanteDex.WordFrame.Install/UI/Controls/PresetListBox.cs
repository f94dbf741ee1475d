/*
 * Owner-drawn list box that shows each web install preset as a title above a description with a
 * download-size line. Items holds only indexes, while the Presets collection supplies what is
 * measured and drawn, so the two must stay in step: setting Presets refills Items and selects the
 * first entry. MeasureItemInternal sizes each row from the same text, fonts and widths that
 * DrawItemInternal paints with, and SelectedPreset maps between a preset and SelectedIndex.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.IO;
using System.Drawing.Text;

namespace LanteDex.WordFrame.Install.UI.Controls
{
    class PresetListBox : ListBox
    {
        /// <summary>
        /// Assigning this field directly skips the refill of Items that the Presets setter
        /// performs.
        /// </summary>
        public WebInstallPresetInfoCollection presets;

      

        public WebInstallPresetInfoCollection Presets
        {
            get
            {
                return presets;
            }

            set
            {
                presets = value;
                // The control stays disabled while Items is cleared and rebuilt, and is enabled
                // again afterwards.
                this.Enabled = false;

                // Populate
                this.Items.Clear();
                for (int ctr = 0; ctr <= presets.Count - 1; ctr++)
                {
                    // Each item is just its position; the handlers look up the preset by e.Index
                    // rather than reading the item.
                    this.Items.Add(ctr);
                }

                if (presets.Count > 0)
                {
                    this.SelectedIndex = 0;
                }

                this.Enabled = true;
            }
        }

        public WebInstallPresetInfo SelectedPreset
        {
            get
            {
                return presets[this.SelectedIndex];
            }

            set
            {
                // find the index the equals that preset
                for (int i = 0; i < presets.Count; i++)
                {
                    // Compares with the == operator of WebInstallPresetInfo, and the first match
                    // sets the selection.
                    if (presets[i] == value)
                    {
                        // Set
                        this.SelectedIndex = i;
                        return;
                    }
                }

                // Reached only when no preset in the collection matches, leaving SelectedIndex
                // unchanged.
                throw new Exception("Value was not found in listbox preset collection.");
            }
        }


        private Font titleFont;
        private Font descriptionFont;

        private int leftMargin;
        private int topMargin;
        /// <summary>
        /// Vertical offset in pixels from the top of the title to the top of the description.
        /// </summary>
        private int distance = 20;

        public PresetListBox()
        {
            Presets = new WebInstallPresetInfoCollection();

            // Fonts
            titleFont = new Font("Arial", 10, FontStyle.Bold); ;
            descriptionFont = new Font("Arial", 10, FontStyle.Regular); ;

            // Margins
            leftMargin = 8;
            topMargin = 10;

            // In design mode always leave drawmode normal
            if (this.DesignMode == false)
            {
                // OwnerDrawVariable makes MeasureItem fire for each item, so rows can have
                // different heights.
                this.DrawMode = DrawMode.OwnerDrawVariable;
            }

            // Events
            this.MeasureItem += new MeasureItemEventHandler(MeasureItemInternal);
            this.DrawItem += new DrawItemEventHandler(DrawItemInternal);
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

        private void MeasureItemInternal(object sender, MeasureItemEventArgs e)
        {
            if (this.DesignMode)
            {
                return;
            }

            Graphics g = e.Graphics;
            WebInstallPresetInfo pi = this.Presets[e.Index];

            string title = pi.Name;
            string description = pi.Description;
            
            if (!pi.FoundInLocalCache)
                description += "\r\nDownload size: " + ((int) (pi.Size/1048576)).ToString("f0") + "MB";
            else
                description += "\r\nDownload size: already downloaded.";

            // The width here matches the rectangle the description is drawn into, so measured and
            // drawn text wrap at the same width.
            Rectangle descriptionRect = new Rectangle(this.leftMargin + 8, this.topMargin + this.distance,
                this.ClientSize.Width - this.leftMargin - 8, e.ItemHeight);


            SizeF titleSize = g.MeasureString(title, this.titleFont, descriptionRect.Width, new StringFormat
            {
                FormatFlags = StringFormatFlags.FitBlackBox
            });

            SizeF descriptionSize = g.MeasureString(description, this.descriptionFont,
                descriptionRect.Width, new StringFormat
                {
                    FormatFlags = StringFormatFlags.FitBlackBox
                });


            // Row height is topMargin plus distance plus both text heights plus 16 pixels of
            // padding; with a 16-pixel title and a 48-pixel description that is 10 + 20 + 16 + 48
            // + 16 = 110.
            e.ItemHeight = this.topMargin + this.distance + (int)titleSize.Height + (int)descriptionSize.Height + 8 + 8;
        }

        private void DrawItemInternal(object sender, DrawItemEventArgs e)
        {
            // DrawItem can arrive with index -1 or while the collection is empty, so nothing is
            // drawn then.
            if (this.DesignMode || this.Presets == null || this.Presets.Count == 0 || e.Index < 0)
            {
                return;
            }

            WebInstallPresetInfo pi = this.Presets[e.Index];

            string title = pi.Name;
            string description = pi.Description;

            if (!pi.FoundInLocalCache)
                description += "\r\nDownload size: " + ((int)(pi.Size / 1048576)).ToString("f0") + "MB";
            else
                description += "\r\nDownload size: already downloaded.";

            // Selected rows get an OldLace background and an orange title; other rows get white
            // with a SteelBlue title.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                // Clear background
                Graphics g = e.Graphics;

                // The fill is inset one pixel at top and bottom, and the light grey border is
                // drawn after it so it stays visible.
                g.FillRectangle(Brushes.OldLace, e.Bounds.X, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height - 2);
                using (Pen pen = new Pen(Brushes.LightGray, .4f))
                    g.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
                g.DrawString(title, this.titleFont, Brushes.Orange, e.Bounds.X + this.leftMargin + 8, e.Bounds.Y + this.topMargin);
                g.DrawString(description, this.descriptionFont, Brushes.Black,
                    new Rectangle(e.Bounds.X + this.leftMargin + 8, e.Bounds.Y + this.topMargin + this.distance,
                        this.ClientSize.Width - this.leftMargin - 8, this.ClientSize.Height), new StringFormat
                        {
                            FormatFlags = StringFormatFlags.FitBlackBox
                        });
            }
            else
            {
                Graphics g = e.Graphics;

                g.FillRectangle(Brushes.White, e.Bounds.X, e.Bounds.Y + 1, e.Bounds.Width, e.Bounds.Height-2);
                using (Pen pen = new Pen(Brushes.LightGray, .4f))
                    g.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
                g.DrawString(title, this.titleFont, Brushes.SteelBlue, e.Bounds.X + this.leftMargin + 8,
                    e.Bounds.Y + this.topMargin);
                g.DrawString(description, this.descriptionFont, Brushes.Black,
                    new Rectangle(e.Bounds.X + this.leftMargin + 8, e.Bounds.Y + this.topMargin + this.distance,
                        this.ClientSize.Width - this.leftMargin - 8, this.ClientSize.Height), new StringFormat
                        {
                            FormatFlags = StringFormatFlags.FitBlackBox
                        });
            }

            // Draws the focus rectangle for the row when the item has focus.
            e.DrawFocusRectangle();
        }

    }
}

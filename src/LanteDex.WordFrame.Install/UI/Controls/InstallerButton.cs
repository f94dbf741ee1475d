/*
 * Draws a flat button from one of the shared images with its caption on top, raising the image on
 * mouse enter and lowering it on paint and on mouse leave. Setting ImageType picks the image and
 * the caption from the same index and resizes the button to fit the image. A click fires on a
 * left-button release inside the bounds after a press on the button, or on Enter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanteDex.WordFrame.Install.UI.Controls
{
	public class InstallerButton : Button
	{
		/// <summary>
		/// Captions in the same order as the ImageManager images, so caption i belongs with image
		/// i.
		/// </summary>
		private static readonly string[] ButtonTextArray = {"Cancel", "Install", "Next", "Back", "Browse", "Exit"};
		/// <summary>
		/// Layout values for DrawText: the text inset for wide images is the image width divided by
		/// ButtonImageOffset, images narrower than 90 px get the fixed ButtonSmallImageOffset, and
		/// ButtonTextOffset nudges the text vertically.
		/// </summary>
		public static double ButtonImageOffset = 4.26;
		public static double ButtonSmallImageOffset = 18;
		public static double ButtonTextOffset = 0.9D;
		/// <summary>
		/// Pixel origins of the pressed and raised image. DrawText subtracts 2 from each, so text
		/// is drawn at (0,0) when pressed and at (-1,-2) when raised.
		/// </summary>
		private const int ButtonDownCoordsX = 2;
		private const int ButtonDownCoordsY = 2;
		private const int ButtonUpCoordsX = 1;
		private const int ButtonUpCoordsY = 0;
		/// <summary>
		/// Set on mouse down, so that a release only clicks when the press started on this button.
		/// </summary>
		private bool clicked;
		private Image buttonImage;
		protected InstallerButtonType imageType;

		public InstallerButton()
		{
			ForeColor = Color.White;
			BackColor = Color.Gainsboro;
			Font = new Font("Verdana", 10f, FontStyle.Bold);
			ImageType = InstallerButtonType.Cancel;
		}

		protected Image ButtonImage
		{
			get { return buttonImage; }
			set
			{
				if (value != null)
				{
					// The button is 2 px larger than the image, which leaves room for the 2 px
					// shift of the pressed image.
					Size = new Size(value.Width + 2, value.Height + 2);
				}
				buttonImage = value;
			}
		}

		public InstallerButtonType ImageType
		{
			get { return imageType; }
			set
			{
				imageType = value;
				int type = (int) imageType;
				// Values below 0 or above the image count fall back to index 0, the Cancel image
				// and caption.
				if (type < 0 || type > ImageManager.ButtonImages.Count)
				{
					type = 0;
				}
				ButtonImage = (Image) ImageManager.ButtonImages[type];
				Text = ButtonTextArray[type];
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			DrawBtnDown(g);
		}

		/// <summary>
		/// Draws directly with a temporary Graphics object instead of invalidating, so the raised
		/// look lasts until the next OnPaint.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			Graphics g = CreateGraphics();
			DrawBtnUp(g);
			g.Dispose();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			Graphics g = CreateGraphics();
			DrawBtnDown(g);
			g.Dispose();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			clicked = true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.X > 0 && e.X < Width && e.Y > 0 && e.Y < Height && e.Button == MouseButtons.Left && clicked)
			{
				PerformClick();
			}
			clicked = false;
			// Invalidate followed by Update repaints at once through OnPaint, which returns the
			// button to the pressed look.
			Invalidate();
			Update();
		}

		protected void DrawBitmapDown(Graphics g)
		{
			if (!Enabled)
			{
				DrawBtnShadowDown(g);
				return;
			}
			g.DrawImage(ButtonImage, ButtonDownCoordsX, ButtonDownCoordsY, ButtonImage.Width, ButtonImage.Height);
		}

		protected void DrawBitmapUp(Graphics g)
		{
			if (!Enabled)
			{
				DrawBitmapGrayUp(g);
				return;
			}
			g.DrawImage(ButtonImage, ButtonUpCoordsX, ButtonUpCoordsY, ButtonImage.Width, ButtonImage.Height);
		}

		protected void DrawBtnShadowDown(Graphics g)
		{
			ControlPaint.DrawImageDisabled(g, ButtonImage, ButtonDownCoordsX, ButtonDownCoordsY, Color.Empty);
		}

		protected void DrawBitmapGrayUp(Graphics g)
		{
			ControlPaint.DrawImageDisabled(g, ButtonImage, ButtonUpCoordsX, ButtonUpCoordsY, Color.Empty);
		}

		protected void DrawBtnUp(Graphics g)
		{
			Brush b = new SolidBrush(BackColor);
			g.FillRectangle(b, 0, 0, ClientSize.Width, ClientSize.Height);
			b.Dispose();
			// The disabled-style image at the pressed origin is drawn under the raised image and
			// serves as its shadow.
			DrawBtnShadowDown(g);
			DrawBitmapUp(g);
			DrawTextUp(g);
		}

		protected void DrawBtnDown(Graphics g)
		{
			Brush b = new SolidBrush(BackColor);
			g.FillRectangle(b, 0, 0, ClientSize.Width, ClientSize.Height);
			b.Dispose();
			DrawBitmapDown(g);
			DrawTextDown(g);
		}

		protected void DrawText(Graphics g, int xOffset, int yOffset)
		{
			xOffset -= 2;
			yOffset -= 2;

			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;

			Font font;
			// A focused button uses a temporary bold copy of the font, which is disposed at the
			// end; the control's own Font is not disposed here.
			if (Focused)
			{
				font = new Font(Font.FontFamily, Font.SizeInPoints, FontStyle.Bold);
			}
			else
			{
				font = Font;
			}

			SizeF stringSize = g.MeasureString(Text, font);
			float width = ButtonImage.Width;
			float smallImageXOffset;
			// Example: a 128 px wide image gives an inset of 128/4.26, about 30 px, and an 80 px
			// image gives 18 px. The caption is centered in the width left after the inset.
			if (width < 90)
			{
				smallImageXOffset = (float) ButtonSmallImageOffset;
			}
			else
			{
				smallImageXOffset = width/((float) ButtonImageOffset);
			}
			// Centers the text height within the image height, then moves the text down by 0.9 px.
			float yTextOffset = (ButtonImage.Height - stringSize.Height)/2 + (float) ButtonTextOffset;
			RectangleF layoutRectangle = new RectangleF(xOffset + smallImageXOffset, yOffset + yTextOffset,
			                                            width - smallImageXOffset, stringSize.Height);
			Brush stringBrush = new SolidBrush(ForeColor);
			g.DrawString(Text, font, stringBrush, layoutRectangle, stringFormat);
			stringBrush.Dispose();
			if (font != Font)
			{
				font.Dispose();
			}
		}

		protected void DrawTextDown(Graphics g)
		{
			DrawText(g, ButtonDownCoordsX, ButtonDownCoordsY);
		}

		protected void DrawTextUp(Graphics g)
		{
			DrawText(g, ButtonUpCoordsX, ButtonUpCoordsY);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Enter is consumed and clicks the button; other keys are left unhandled.
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				PerformClick();
			}
		}
	}
}

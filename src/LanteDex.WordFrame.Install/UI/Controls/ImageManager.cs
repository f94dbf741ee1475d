/*
 * Loads six button bitmaps from embedded resources once, in the static constructor, and exposes
 * them as a list indexed from 0.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace LanteDex.WordFrame.Install.UI.Controls
{
	internal class ImageManager
	{
		private static ArrayList buttonImages;

		private ImageManager()
		{
		}

		static ImageManager()
		{
			LoadButtonImages();
		}

		public static ArrayList ButtonImages
		{
			get { return buttonImages; }
		}

		private static void LoadButtonImages()
		{
			buttonImages = new ArrayList();

			var assembly = Assembly.GetAssembly(typeof (ImageManager));
			for (int imageIndex = 1; imageIndex <= 6; imageIndex++)
			{
				// Index 1 becomes Button.001.png, so list position 0 holds image 001.
				string imageResourceName = string.Format("LanteDex.WordFrame.Install.Resources.Images.Button.{0}.png", imageIndex.ToString().PadLeft(3, '0'));
				Stream imageStream = assembly.GetManifestResourceStream(imageResourceName);
				Bitmap bitmap = new Bitmap(imageStream);

				buttonImages.Add(bitmap);
			}
		}
	}
}

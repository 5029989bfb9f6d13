/*
 * Pairs an image with a rectangle that marks the part of it to use. All size and position members
 * read from that rectangle, not from the image.
 */
using SolvaTra.Common.Utilities;
using System.Drawing;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Represents a part of an image at a specied offset.
	/// 
	/// This object is immutable.
	/// </summary>
	public sealed class GalleryImagePart
	{
		private readonly Image _image;
		private readonly Rectangle _offset;

		public GalleryImagePart(Image image)
		{
			// The check runs before any field is set, so a null image never produces a half-built
			// object.
			ArgChecker.AssertArgNotNull(image, "image");

			_image = image;
			// With no rectangle given, the part covers the whole image, from 0,0 to the image's
			// width and height.
			_offset = new Rectangle(0, 0, image.Width, image.Height);
		}

		public GalleryImagePart(Image image, Rectangle offset)
		{
			ArgChecker.AssertArgNotNull(image, "image");

			_image = image;
			// The rectangle is not checked against the image bounds; it is stored as given.
			_offset = offset;
		}

		public GalleryImagePart(Image image, Point location, Size size)
		{
			ArgChecker.AssertArgNotNull(image, "image");

			_image = image;
			// Equivalent to the rectangle constructor, built from a corner point and a size.
			_offset = new Rectangle(location, size);
		}

		public Image Image
		{
			// The same Image instance that was passed in; this class neither copies nor disposes
			// it.
			get { return _image; }
		}

		public Rectangle Offset
		{
			get { return _offset; }
		}

		public Point Location
		{
			get { return _offset.Location; }
		}

		public Size Size
		{
			get { return _offset.Size; }
		}

		public int Width
		{
			// The width of the selected part, which can differ from Image.Width.
			get { return _offset.Size.Width; }
		}

		public int Height
		{
			get { return _offset.Size.Height; }
		}

		public override string ToString()
		{
			return string.Format("Offset: {0}", _offset);
		}
	}
}

using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	/// <summary>
	/// Provides export options for GIF files.
	/// </summary>
	public class GifExportFileFormat : ImageExportFormat
	{
		/// <summary>
		/// Gets the preference name that this file format uses.
		/// </summary>
		/// <value></value>
		public override FormatId Id
		{
			get { return FormatIds.GifExportFileFormat; }
		}

		/// <summary>
		/// Gets the supported extensions, e.g., .dwg.
		/// </summary>
		/// <returns>The supported extensions.</returns>
		public override string[] GetExportSupportedFileExtensions()
		{
			return new string[] { ".gif" };
		}

		/// <summary>
		/// Gets the name that will typically be user displayable when accessing
		/// this file format's file types, e.g., Autodesk AutoCAD 2007.
		/// </summary>
		/// <returns>The popular name of this file format.</returns>
		public override string GetPopularName()
		{
			return "GIF Image";
		}

		#region Abstract Overrides

		/// <summary>
		/// Creates the export preferences.
		/// </summary>
		/// <returns>The export preferences for this file format.</returns>
		protected override ICoreApplicationSettings CreateExportPreferences()
		{
			return new ImageExportPreferences();
		}

		/// <summary>
		/// Saves the image using the specified file.
		/// </summary>
		/// <param name="image">The image to save.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="preferences">The preferences.</param>
		protected override void DoImageSave(Bitmap image, string fileName, ImageExportPreferences preferences)
		{
			// 255 is the largest count the quantizer accepts. At most 254 averaged colours are
			// kept (indices 0 to 253), and index 255 is reserved for fully transparent pixels.
			// Eight colour bits put the leaves at full channel depth before any reduction.
			var quantizer = new OctreeQuantizer(255, 8); // The GIF image format only supports up to 256 colors
			// The quantized bitmap is disposed once written. The caller still owns image.
			using (var quantized = quantizer.Quantize(image))
			{
				quantized.Save(fileName, GetImageFormat());
			}
		}

		/// <summary>
		/// Gets the image format.
		/// </summary>
		/// <returns></returns>
		protected override ImageFormat GetImageFormat()
		{
			return ImageFormat.Gif;
		}

		#endregion

		#region Nested Class: Quantizers

		/// <summary>
		/// Colour reduction in three steps: an optional first pass over every pixel, then palette
		/// construction, then a second pass that writes one palette index per pixel.
		/// </summary>
		private abstract class Quantizer
		{
			private readonly bool singlePass;

			protected Quantizer(bool singlePass)
			{
				this.singlePass = singlePass;
			}

			public Bitmap Quantize(Image source)
			{
				int height = source.Height;
				int width = source.Width;
				Rectangle bounds = new Rectangle(0, 0, width, height);

				// Here we create a bitmap of the same size that uses Argb32, as this is the format Drawing.Image uses
				// to internally represent an image on the whole. Working with Argb32 means that we don't have byte
				// alignment issues to deal with. (Drawing.Bitmap may take care of this for us anyway, simplifying the
				// code).
				Bitmap sourceData = new Bitmap(width, height, PixelFormat.Format32bppArgb);

				// Here we use the Graphics class to copy the image onto the already created bitmap.
				// The bitmap object will then use the correct internal representation (Format32bppArgb).
				using (Graphics g = Graphics.FromImage(sourceData))
				{
					// Pixel units make bounds match the drawn image one-to-one.
					g.PageUnit = GraphicsUnit.Pixel;
					g.DrawImageUnscaled(source, bounds);
					// Now source data should be a representation of the original image, but using the correct
					// internal colour format (Format32bppArgb) which will be easier to work with.
				}

				// Palette construction below reads the tree this pass fills, so it must stay
				// before GetPalette.
				if (!singlePass)
				{
					FirstPass(sourceData, width, height);
				}

				// We create a second bitmap that we will use to store the output of the quantizer.
				Bitmap output = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

				// Now we initialize the palette for our output from the quantizer
				output.Palette = GetPalette(output.Palette);

				// This runs after GetPalette because building the palette also assigns the indices
				// that QuantizePixel returns. Bitmap.Palette hands back a copy, which is why the
				// edited palette is assigned back above.
				SecondPass(sourceData, output, width, height, bounds);
				sourceData.Dispose();
				return output;
			}

			// Allows for initial quantization step
			private void FirstPass(Bitmap sourceData, int width, int height)
			{
				// Loop through each pixel and invoke the firstPass delegate on it
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						// Fully transparent pixels are added to the tree as well, though the
						// second pass never looks them up.
						Color pixel = sourceData.GetPixel(x, y);
						InitialQuantizePixel(pixel);
					}
				}
			}

			private void SecondPass(Bitmap sourceData, Bitmap output, int width, int height, Rectangle bounds)
			{
				BitmapData outputData = null;
				try
				{
					// Then we lock the source and output bitmaps in memory to make it faster to access
					// the contents quickly.
					outputData = output.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
					// Seeding from the top-left pixel lets the loop reuse the last index while the
					// colour repeats. A run of equal pixels then costs one lookup.
					Color pixel = sourceData.GetPixel(0, 0);
					Color lastPixel = pixel;
					byte quantizedPixel = QuantizePixel(pixel);

					IntPtr outputBits = outputData.Scan0;
					// Rows are Stride bytes apart, and Stride can exceed width because rows are
					// padded to a multiple of 4 bytes. Width 10 gives Stride 12, so height 5 needs
					// 60 bytes.
					int outputLength = outputData.Stride * height;
					var bitData = new byte[outputLength];
					// Copying the locked bits in first means the padding bytes are written back
					// unchanged.
					Marshal.Copy(outputBits, bitData, 0, outputLength);

					int bitDataIndex = 0;
					for (int y = 0; y < height; y++)
					{
						int bitDataIndexRow = bitDataIndex;
						for (int x = 0; x < width; x++)
						{
							pixel = sourceData.GetPixel(x, y);
							if (lastPixel != pixel)
							{
								quantizedPixel = QuantizePixel(pixel);
								lastPixel = pixel;
							}
							bitData[bitDataIndexRow] = quantizedPixel;
							++bitDataIndexRow;
						}
						// Advance by Stride, not width, to reach the start of the next padded row.
						bitDataIndex += outputData.Stride;
					}

					// This must happen before UnlockBits, which commits the locked buffer to the
					// bitmap.
					Marshal.Copy(bitData, 0, outputBits, outputLength);
				}
				finally
				{
					output.UnlockBits(outputData);
				}
			}

			protected virtual void InitialQuantizePixel(Color pixel)
			{
			}

			protected abstract byte QuantizePixel(Color pixel);

			protected abstract ColorPalette GetPalette(ColorPalette original);
		}

		#endregion

		#region Nested Class: OctreeQuantizer

		private class OctreeQuantizer : Quantizer
		{
			private readonly Octree octree;
			private readonly int maxColors;

			/* Stage 1: You take every color in your source data and send it to the tree, using these rules:
				1. If you're at a bottom level, increment the pixel count and add the RGB values to the running totals
				and return.
				2. If not, calculate which branch to send it to. Check to see if this branch exists. If it doesn't,
				create a new branch containing the next level and add a count of 1 leaf to our reducibility list.
				3. Recurse into the new node, depth first, until we get to item #1, which will eventually stop the
				recursion.
			 */

			public OctreeQuantizer(int maxColors, int maxColorBits)
				: base(false)
			{
				// maxColors is itself used as a palette index and cast to byte, so it must not
				// exceed 255.
				if (maxColors > 255)
					throw new ArgumentOutOfRangeException("maxColors", maxColors, "The number of colors should be less than 256");

				// The bit count is the leaf depth, and Mask has one entry for each of levels 0 to
				// 7.
				if ((maxColorBits < 1) | (maxColorBits > 8))
					throw new ArgumentOutOfRangeException("maxColorBits", maxColorBits, "This should be between 1 and 8");

				this.octree = new Octree(maxColorBits);
				this.maxColors = maxColors;
			}

			protected override void InitialQuantizePixel(Color pixel)
			{
				// Step 1 - Move this colour into the octree
				octree.AddColor(pixel);
			}

			protected override byte QuantizePixel(Color pixel)
			{
				// The color at index maxColors is guaranteed to be empty, which is ok for us
				// to use as we already restrict colorCount to (1..255)
				byte paletteIndex = (byte)this.maxColors;
				// Only alpha 0 goes to the reserved entry. Any other alpha is matched on RGB
				// alone, and the palette colours are opaque.
				if (pixel.A > 0)
				{
					paletteIndex = (byte)octree.GetPaletteIndex(pixel);
				}
				// And here we have the value for the pixel to quantize......
				return paletteIndex;
			}

			protected override ColorPalette GetPalette(ColorPalette original)
			{
				// Asking for maxColors - 1 leaves keeps palette indices below maxColors. With 255
				// that means at most 254 colours; entries from the last colour up to 254 keep
				// whatever the original palette held.
				ArrayList palette = octree.Palletize(maxColors - 1);
				for (int index = 0; index < palette.Count; index++)
					original.Entries[index] = (Color)palette[index];

				// Set the entry used for transparent pixels
				original.Entries[maxColors] = Color.FromArgb(0, 0, 0, 0);
				return original;
			}

			[Obfuscation(Exclude = true)]
			private class Octree
			{
				private readonly OctreeNode root;
				private readonly OctreeNode[] reducibleNodes;
				private readonly int maxColorBits;
				private OctreeNode previousNode;
				private int previousColor;

				public Octree(int maxColorBits)
				{
					this.maxColorBits = maxColorBits;
					Leaves = 0;
					// There is one reducible list per level. Only levels 0 to maxColorBits - 1
					// hold non-leaf nodes, so 9 slots cover the 8-bit maximum.
					reducibleNodes = new OctreeNode[9];
					root = new OctreeNode(0, this.maxColorBits, this);
					previousColor = 0;
					previousNode = null;
				}

				/// <summary>
				/// The leaf reached by the last colour is cached, so consecutive identical pixels
				/// skip the descent.
				/// </summary>
				public void AddColor(Color pixel)
				{
					// Check if this request is for the same color as the last
					if (previousColor == pixel.ToArgb())
					{
						// If so, check if I have a previous node setup. This will only occur if the first color in the
						// image happens to be black, with an alpha component of zero.
						if (null == previousNode)
						{
							previousColor = pixel.ToArgb();
							root.AddColor(pixel, maxColorBits, 0, this);
						}
						else
						{
							// Just update the previous node
							previousNode.Increment(pixel);
						}
					}
					else
					{
						previousColor = pixel.ToArgb();
						root.AddColor(pixel, maxColorBits, 0, this);
					}
				}

				/// <summary>
				/// Reduce the depth of the tree
				/// </summary>
				private void Reduce()
				{
					// Find the deepest level array that's populated
					int index = maxColorBits - 1;
					// This scans from the deepest non-leaf level upward and stops at 0, so the
					// root is the last resort. Deeper lists are already empty, so every child of
					// the chosen node is a leaf whose totals are complete.
					while ((index > 0) && (reducibleNodes[index] == null))
						index--;

					// Reduce the node most recently added to the list at level 'index'
					OctreeNode node = reducibleNodes[index];
					// Unlinking keeps the node, now becoming a leaf, from being chosen again. A
					// node with 3 children turns into 1 leaf, so Leaves drops by 2.
					reducibleNodes[index] = node.NextReducible;

					// Decrement the leaf count after reducing the node
					Leaves -= node.Reduce();

					// And just in case I've reduced the last color to be added, and the next color to
					// be added is the same, invalidate the previousNode...
					previousNode = null;
				}

				private int Leaves
				{
					get;
					set;
				}

				private OctreeNode[] ReducibleNodes
				{
					get { return reducibleNodes; }
				}

				private void TrackPrevious(OctreeNode node)
				{
					previousNode = node;
				}

				/// <summary>
				/// Keep reducing the tree until the number of colors is at estimatedN, and return the count of colors present
				/// </summary>
				/// <param name="colorCount"></param>
				/// <returns>The list of reduced colors</returns>
				public ArrayList Palletize(int colorCount)
				{
					// The loop stops once Leaves is at or below colorCount. One reduction can
					// remove several leaves, so the final count may be lower.
					while (Leaves > colorCount)
						Reduce();

					// Now palletize the nodes
					ArrayList palletizedColors = new ArrayList(Leaves);
					int paletteIndex = 0;
					// Indices follow depth-first child order 0 to 7. GetPaletteIndex walks the
					// same path, so each lookup lands on the index assigned here.
					root.ConstructPalette(palletizedColors, ref paletteIndex);

					// And return the palette
					return palletizedColors;
				}

				public int GetPaletteIndex(Color pixel)
				{
					return root.GetPaletteIndex(pixel, 0);
				}

				/// <summary>
				/// This is the bit tested at each level; level 0 reads the most significant bit of
				/// each channel.
				/// </summary>
				private static readonly int[] Mask = new int[8] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

				/// <summary>
				/// Class which encapsulates each node in the tree
				/// </summary>
				protected class OctreeNode
				{
					private bool leaf;
					private int pixelCount;
					// The sums are long: millions of bright pixels overflow an int.
					private long red;
					private long green;
					private long blue;
					private readonly OctreeNode[] children;
					private int paletteIndex;

					/// <summary>
					/// Construct the node
					/// </summary>
					/// <param name="level">The level in the tree = 0 - 7</param>
					/// <param name="colorBits">The number of significant color bits in the image</param>
					/// <param name="octree">The tree to which this node belongs</param>
					public OctreeNode(int level, int colorBits, Octree octree)
					{
						// Construct the new node
						leaf = (level == colorBits);

						red = green = blue = 0;
						pixelCount = 0;

						// If a leaf, increment the leaf count
						if (leaf)
						{
							octree.Leaves++;
							NextReducible = null;
							children = null;
						}
						else
						{
							// Otherwise add this to the reducible nodes
							NextReducible = octree.ReducibleNodes[level];
							// The node is pushed on the front of this level's list, so Reduce
							// takes the most recently created node at a level first.
							octree.ReducibleNodes[level] = this;
							children = new OctreeNode[8];
						}
					}

					public void AddColor(Color pixel, int colorBits, int level, Octree octree)
					{
						// Update the color information if this is a leaf
						if (leaf)
						{
							Increment(pixel);
							// Setup the previous node
							octree.TrackPrevious(this);
						}
						else
						{
							// Go to the next level down in the tree
							int shift = 7 - level;
							// The child index packs one bit from each channel in R, G, B order.
							// For (200, 100, 50) at level 0, only R has 0x80 set, giving
							// (0x80 >> 7) << 2 = 4.
							int index = (((pixel.R & Mask[level]) >> shift) << 2) |
										(((pixel.G & Mask[level]) >> shift) << 1) |
										((pixel.B & Mask[level]) >> shift);

							OctreeNode child = children[index];

							if (null == child)
							{
								// Create a new child node & store in the array
								child = new OctreeNode(level + 1, colorBits, octree);
								children[index] = child;
							}

							// Add the color to the child node
							child.AddColor(pixel, colorBits, level + 1, octree);
						}
					}

					public OctreeNode NextReducible
					{
						get;
					}

					public int Reduce()
					{
						red = green = blue = 0;
						int childNodes = 0;

						// Loop through all children and add their information to this node
						for (int index = 0; index < 8; index++)
						{
							if (null != children[index])
							{
								// Only leaves are incremented, so this node's own totals are zero
								// before the merge and end up equal to its children's sums.
								red += children[index].red;
								green += children[index].green;
								blue += children[index].blue;
								pixelCount += children[index].pixelCount;
								++childNodes;
								children[index] = null;
							}
						}

						// Now change this to a leaf node
						leaf = true;

						// Return the number of nodes to decrement the leaf count by
						return (childNodes - 1);
					}

					public void ConstructPalette(IList palette, ref int currentPaletteIndex)
					{
						// A leaf's colour is the mean of its pixels: red values 200 and 100 give
						// 150. Every leaf has at least one pixel, because AddColor increments a
						// new leaf right away and a reduced node inherits its children's counts.
						if (leaf)
						{
							// Consume the next palette index
							paletteIndex = currentPaletteIndex++;

							// And set the color of the palette entry
							palette.Add(Color.FromArgb((int)(red / pixelCount), (int)(green / pixelCount), (int)(blue / pixelCount)));
						}
						else
						{
							// Loop through children looking for leaves
							for (int index = 0; index < 8; index++)
							{
								if (null != children[index])
									children[index].ConstructPalette(palette, ref currentPaletteIndex);
							}
						}
					}

					/// <summary>
					/// This uses the same child index as AddColor and stops at the first leaf,
					/// which after reduction may sit at an inner level.
					/// </summary>
					public int GetPaletteIndex(Color pixel, int level)
					{
						int paletteIndex = this.paletteIndex;
						if (!leaf)
						{
							var shift = 7 - level;
							int index = (((pixel.R & Mask[level]) >> shift) << 2) |
										(((pixel.G & Mask[level]) >> shift) << 1) |
										((pixel.B & Mask[level]) >> shift);

							if (null != children[index])
								paletteIndex = children[index].GetPaletteIndex(pixel, level + 1);
							else
							{
								// This is reached only for a colour whose path was never built,
								// that is, one not added during the first pass.
								throw new Exception("Didn't expect this!");
							}
						}
						return paletteIndex;
					}

					public void Increment(Color pixel)
					{
						pixelCount++;
						red += pixel.R;
						green += pixel.G;
						blue += pixel.B;
					}
				}
			}
		}

		#endregion
	}
}

// Stand-in for the Unity engine's assets: Texture2D (size, pixels, PNG/JPEG in and out),
// TextAsset, AnimationClip, Material, colliders. Nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color32[] pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		/// <summary>
		/// The format and mipmap flag are dropped here; Unity keeps the format and builds mipmaps
		/// when asked.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		internal Texture2D() : this(2, 2) { }

		public bool Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
			return true;
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors)
		{
			if(colors.Length != pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
			Array.Copy(colors, pixels, colors.Length);
		}

		/// <summary>
		/// x and y index the array directly here, unlike Unity, which clamps or repeats coordinates
		/// outside the texture by its wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }

		/// <summary>
		/// Does nothing in this stub, where Unity uploads the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }

		/// <summary>Reads PNG or JPEG bytes; false (and a blank texture) for anything else.</summary>
		public bool LoadImage(byte[] data)
		{
			try
			{
				StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				Resize(image.Width, image.Height);
				// Unity keeps the bottom row first
				for(int y = 0; y < height; ++y)
				{
					for(int x = 0; x < width; ++x)
					{
						int s = ((height - 1 - y) * width + x) * 4;
						pixels[y * width + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
					}
				}
				return true;
			}
			catch(Exception)
			{
				Resize(8, 8);
				return false;
			}
		}

		public byte[] EncodeToPNG()
		{
			byte[] data = new byte[width * height * 4];
			for(int y = 0; y < height; ++y)
			{
				for(int x = 0; x < width; ++x)
				{
					Color32 c = pixels[(height - 1 - y) * width + x];
					int d = (y * width + x) * 4;
					data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
				}
			}
			using(MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public TextAsset() : this(new byte[0]) { }

		/// <summary>A text asset read from a file under Assets/, as the build would ship it.</summary>
		public TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public static TextAsset FromFile(string path)
		{
			TextAsset asset = new TextAsset(File.ReadAllBytes(path));
			asset.name = Path.GetFileNameWithoutExtension(path);
			return asset;
		}
	}

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; }
		public Collider() { enabled = true; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public bool isTrigger { get; set; }
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 center { get; set; }
		public Vector2 size { get; set; }
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace Teltevex.Client
{
	/// <summary>
	/// Images loaded once and shared; the files stay free to replace or delete.
	/// </summary>
	public static class ImageCache
	{
		private static readonly Dictionary<string, Bitmap> MyImages = new Dictionary<string, Bitmap>();
		private static readonly Dictionary<string, DateTime> MyTimes = new Dictionary<string, DateTime>();

		/// <summary>
		/// The image in the file, loaded again when the file changes; null if it can't be loaded.
		/// The caller must not dispose it.
		/// </summary>
		public static Bitmap GetImage(string Filename)
		{
			lock (MyImages)
			{
				try
				{
					DateTime Written = File.GetLastWriteTimeUtc(Filename);
					Bitmap Image;
					if (MyImages.TryGetValue(Filename, out Image) && MyTimes[Filename] == Written) return Image;
					Image = FromBytes(File.ReadAllBytes(Filename));
					MyImages[Filename] = Image;
					MyTimes[Filename] = Written;
					return Image;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The image at a file: or http: address, or null on failure. UseCache keeps it by its
		/// address and hands the same one back next time; NoCache skips any cached copy on the way.
		/// </summary>
		public static Bitmap GetImageFromUrl(string Url, bool UseCache, bool NoCache)
		{
			string Key = "url:" + Url;
			Bitmap Image;
			if (UseCache)
			{
				lock (MyImages)
				{
					if (MyImages.TryGetValue(Key, out Image)) return Image;
				}
			}
			try
			{
				using (WebResponse Response = Tools.Request(Url, NoCache).GetResponse())
				using (Stream Body = Response.GetResponseStream())
				using (MemoryStream Copy = new MemoryStream())
				{
					Body.CopyTo(Copy);
					Image = FromBytes(Copy.ToArray());
				}
			}
			catch
			{
				return null;
			}
			if (UseCache)
			{
				lock (MyImages) { MyImages[Key] = Image; }
			}
			return Image;
		}

		private static Bitmap FromBytes(byte[] Bytes)
		{
			using (MemoryStream Stream = new MemoryStream(Bytes))
			using (Image Loaded = Image.FromStream(Stream))
			{
				return new Bitmap(Loaded);
			}
		}
	}
}

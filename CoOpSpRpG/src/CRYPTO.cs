/*
 * Turns color and byte arrays into uppercase hexadecimal MD5 digests, and converts between Color
 * arrays and flat RGBA byte arrays. Each hashing method writes its inputs into a MemoryStream
 * through a BinaryWriter in a fixed order. It then hands the stream to streamToMD5, which rewinds,
 * hashes and closes it. bytesToColor(colorsToBytes(c)) gives back c, and the reverse holds for
 * byte arrays whose length is a multiple of four.
 */
namespace CoOpSpRpG {
public static class CRYPTO
{
	/// <summary>
	/// The writers leave the position at the end, so without the rewind the digest would cover no
	/// bytes. The stream is closed here, so callers must not use it afterwards. Each digest byte
	/// becomes two uppercase hex digits, giving a 32-character string.
	/// </summary>
	private static string streamToMD5(System.IO.Stream stream)
	{
		stream.Position = 0L;
		System.Security.Cryptography.MD5CryptoServiceProvider mD5CryptoServiceProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
		mD5CryptoServiceProvider.ComputeHash(stream);
		stream.Close();
		byte[] hash = mD5CryptoServiceProvider.Hash;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		foreach (byte value in hash)
		{
			stringBuilder.Append(string.Format("{0:X2}", value));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Only the top layer is written as RGB without alpha, so a change to top alpha leaves the hash
	/// unchanged; the other layers include alpha. topD must be non-null, while a null emit, spec or
	/// bump array is skipped. The layer order is fixed, so passing the same arrays in swapped
	/// positions gives a different hash.
	/// </summary>
	public static string makeShipHash(Microsoft.Xna.Framework.Color[] topD, Microsoft.Xna.Framework.Color[] emitD, Microsoft.Xna.Framework.Color[] specD, Microsoft.Xna.Framework.Color[] bumpD)
	{
		System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
		using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream))
		{
			foreach (Microsoft.Xna.Framework.Color color in topD)
			{
				binaryWriter.Write(color.R);
				binaryWriter.Write(color.G);
				binaryWriter.Write(color.B);
			}
			if (emitD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in emitD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			if (specD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in specD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			if (bumpD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in bumpD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			return streamToMD5(memoryStream);
		}
	}

	/// <summary>
	/// Uses the same layout as makeShipHash, with botD's RGB bytes inserted right after topD's;
	/// both of these must be non-null.
	/// </summary>
	public static string makeAllHash(Microsoft.Xna.Framework.Color[] topD, Microsoft.Xna.Framework.Color[] botD, Microsoft.Xna.Framework.Color[] emitD, Microsoft.Xna.Framework.Color[] specD, Microsoft.Xna.Framework.Color[] bumpD)
	{
		System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
		using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream))
		{
			foreach (Microsoft.Xna.Framework.Color color in topD)
			{
				binaryWriter.Write(color.R);
				binaryWriter.Write(color.G);
				binaryWriter.Write(color.B);
			}
			foreach (Microsoft.Xna.Framework.Color color in botD)
			{
				binaryWriter.Write(color.R);
				binaryWriter.Write(color.G);
				binaryWriter.Write(color.B);
			}
			if (emitD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in emitD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			if (specD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in specD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			if (bumpD != null)
			{
				foreach (Microsoft.Xna.Framework.Color color in bumpD)
				{
					binaryWriter.Write(color.R);
					binaryWriter.Write(color.G);
					binaryWriter.Write(color.B);
					binaryWriter.Write(color.A);
				}
			}
			return streamToMD5(memoryStream);
		}
	}

	/// <summary>
	/// Writing the array byte by byte produces exactly the raw array in the stream, so the digest
	/// is that of data itself.
	/// </summary>
	public static string makeHash(byte[] data)
	{
		System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
		using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream))
		{
			foreach (byte value in data)
			{
				binaryWriter.Write(value);
			}
			return streamToMD5(memoryStream);
		}
	}

	/// <summary>
	/// Only RGB is hashed, so two arrays that differ only in alpha give the same string.
	/// </summary>
	public static string makeHash(Microsoft.Xna.Framework.Color[] botD)
	{
		System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
		using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream))
		{
			foreach (Microsoft.Xna.Framework.Color color in botD)
			{
				binaryWriter.Write(color.R);
				binaryWriter.Write(color.G);
				binaryWriter.Write(color.B);
			}
			return streamToMD5(memoryStream);
		}
	}

	/// <summary>
	/// Reads four bytes per color in R, G, B, A order, and a length not divisible by four drops the
	/// tail: 10 bytes give 2 colors and the last 2 bytes are ignored.
	/// </summary>
	public static Microsoft.Xna.Framework.Color[] bytesToColor(byte[] bytes)
	{
		Microsoft.Xna.Framework.Color[] colors = new Microsoft.Xna.Framework.Color[bytes.Length / 4];
		int byteIndex = 0;
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].R = bytes[byteIndex];
			byteIndex++;
			colors[i].G = bytes[byteIndex];
			byteIndex++;
			colors[i].B = bytes[byteIndex];
			byteIndex++;
			colors[i].A = bytes[byteIndex];
			byteIndex++;
		}
		return colors;
	}

	/// <summary>
	/// Writes R, G, B, A for each color into an array four times the input length, matching the
	/// layout bytesToColor reads.
	/// </summary>
	public static byte[] colorsToBytes(Microsoft.Xna.Framework.Color[] colors)
	{
		byte[] bytes = new byte[colors.Length * 4];
		int byteIndex = 0;
		foreach (Microsoft.Xna.Framework.Color color in colors)
		{
			bytes[byteIndex] = color.R;
			byteIndex++;
			bytes[byteIndex] = color.G;
			byteIndex++;
			bytes[byteIndex] = color.B;
			byteIndex++;
			bytes[byteIndex] = color.A;
			byteIndex++;
		}
		return bytes;
	}
}
}

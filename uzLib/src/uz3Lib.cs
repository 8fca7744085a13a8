using System;
using System.IO;

namespace uzLib
{
	public partial class uz3Lib
	{
		/// <summary>
		/// Compresses an Unreal package into one zlib stream behind the .uz3 header.
		/// </summary>
		public override bool CompressFile(string SourceFilename, string TargetFilename)
		{
			byte[] Source = ReadPackage(SourceFilename);
			return WriteTarget(TargetFilename, Writer =>
			{
				Writer.Write(UZ3_MAGIC_NUMBER);
				Writer.Write((uint)Source.Length);
				Writer.Write(ZlibCompress(Source, 0, Source.Length));

				bool bCancel = false;
				raise_CompressionUpdateEvent((uint)Source.Length, (uint)Source.Length, "Compressing", ref bCancel);
				return !bCancel;
			});
		}

		/// <summary>
		/// Checks the .uz3 header and inflates the stream to the stored size.
		/// </summary>
		public override bool DecompressFile(string SourceFilename, string TargetFilename)
		{
			byte[] Source = File.ReadAllBytes(SourceFilename);
			if(ReadUInt32(Source, 0) != UZ3_MAGIC_NUMBER)
				throw new CompressionException("'" + SourceFilename + "' is not a .uz3 file.");
			uint Size = ReadUInt32(Source, 4);
			if(Size > int.MaxValue)
				throw new CompressionException("The stored size is out of range.");

			return WriteTarget(TargetFilename, Writer =>
			{
				Writer.Write(ZlibDecompress(Source, 8, Source.Length - 8, (int)Size));

				bool bCancel = false;
				raise_DecompressionUpdateEvent((uint)Source.Length, (uint)Source.Length, "Decompressing", ref bCancel);
				return !bCancel;
			});
		}
	}
}

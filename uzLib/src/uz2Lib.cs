/*
 * Stores a package as zlib-compressed blocks of at most UNCOMPR_BLOCK_SIZE input bytes, each
 * preceded by its compressed and uncompressed sizes as 32-bit values. Decompression walks these
 * headers in order and inflates each block to its stated size. Both directions report progress
 * after every block, and the writer callback returns false once a handler sets the cancel flag.
 */
using System;
using System.IO;

namespace uzLib
{
	public partial class uz2Lib
	{
		/// <summary>
		/// Compresses an Unreal package into .uz2 blocks of at most UNCOMPR_BLOCK_SIZE bytes.
		/// </summary>
		public override bool CompressFile(string SourceFilename, string TargetFilename)
		{
			byte[] Source = ReadPackage(SourceFilename);
			return WriteTarget(TargetFilename, Writer =>
			{
				bool bCancel = false;
				for(int Pos = 0; Pos < Source.Length; Pos += UNCOMPR_BLOCK_SIZE)
				{
					// The last block takes the remainder: a source of two and a half blocks gives
					// two full blocks, then a half block.
					int Count = Math.Min(UNCOMPR_BLOCK_SIZE, Source.Length - Pos);
					byte[] Block = ZlibCompress(Source, Pos, Count);
					// The compressed size comes first, then the uncompressed size, in the order
					// DecompressFile reads them.
					Writer.Write((uint)Block.Length);
					Writer.Write((uint)Count);
					Writer.Write(Block);

					raise_CompressionUpdateEvent((uint)(Pos + Count), (uint)Source.Length, "Compressing block", ref bCancel);
					if(bCancel)
						return false;
				}
				return true;
			});
		}

		/// <summary>
		/// Inflates the .uz2 blocks one after the other.
		/// </summary>
		public override bool DecompressFile(string SourceFilename, string TargetFilename)
		{
			byte[] Source = File.ReadAllBytes(SourceFilename);
			return WriteTarget(TargetFilename, Writer =>
			{
				bool bCancel = false;
				for(int Pos = 0; Pos < Source.Length; )
				{
					uint CompressedSize = ReadUInt32(Source, Pos);
					uint UncompressedSize = ReadUInt32(Source, Pos + 4);
					// A zero or oversized field rejects the input, which is how a non-.uz2 file is
					// caught.
					if(CompressedSize == 0 || CompressedSize > COMPR_BLOCK_SIZE || UncompressedSize == 0 || UncompressedSize > UNCOMPR_BLOCK_SIZE)
						throw new CompressionException("Block sizes out of range: not a .uz2 file.");
					// This comparison is done in long, so a negative remainder also counts as cut
					// off.
					if(CompressedSize > Source.Length - Pos - 8)
						throw new CompressionException("The file is cut off.");

					Writer.Write(ZlibDecompress(Source, Pos + 8, (int)CompressedSize, (int)UncompressedSize));
					Pos += 8 + (int)CompressedSize;

					// Progress counts source bytes consumed, headers included.
					raise_DecompressionUpdateEvent((uint)Pos, (uint)Source.Length, "Decompressing block", ref bCancel);
					if(bCancel)
						return false;
				}
				return true;
			});
		}
	}
}

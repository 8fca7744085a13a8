using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;

namespace uzLib
{
	public abstract partial class UCompressBase
	{
		private const string ZLIB_LIBRARY_NAME = "libz.so.1";
		private const int Z_OK = 0;

		/// <summary>
		/// zlib's compress and uncompress, looked up when zlib is loaded.
		/// </summary>
		private IntPtr m_CompressFunc;
		private IntPtr m_DecompressFunc;

		/// <summary>
		/// Loads the machine's zlib on first use and looks up compress and uncompress.
		/// </summary>
		private unsafe void LoadZlib()
		{
			if(m_hZlibDLL != null)
				return;

			IntPtr Handle;
			if(!NativeLibrary.TryLoad(ZLIB_LIBRARY_NAME, out Handle))
				throw new LoadLibraryException("Could not load " + ZLIB_LIBRARY_NAME + ".");

			if(!NativeLibrary.TryGetExport(Handle, "compress", out m_CompressFunc) || !NativeLibrary.TryGetExport(Handle, "uncompress", out m_DecompressFunc))
			{
				NativeLibrary.Free(Handle);
				throw new LoadLibraryException("compress or uncompress not found in " + ZLIB_LIBRARY_NAME + ".");
			}
			m_hZlibDLL = (HINSTANCE__*)Handle.ToPointer();
		}

		/// <summary>
		/// Calls zlib's compress or uncompress on Count bytes of Source from Offset, with room for
		/// TargetSize bytes, and returns the bytes written. zlib's uLong is C's unsigned long, as
		/// wide as a pointer on Linux.
		/// </summary>
		private unsafe byte[] CallZlib(bool bCompress, byte[] Source, int Offset, int Count, int TargetSize)
		{
			LoadZlib();
			IntPtr Function = bCompress ? m_CompressFunc : m_DecompressFunc;
			nuint Size = (nuint)TargetSize;
			byte[] Target = new byte[TargetSize];
			int Result;
			fixed(byte* pTarget = Target, pSource = Source)
				Result = ((delegate* unmanaged<byte*, nuint*, byte*, nuint, int>)Function)(pTarget, &Size, pSource + Offset, (nuint)Count);

			if(Result != Z_OK)
				throw new CompressionException(Result);
			Array.Resize(ref Target, (int)Size);
			return Target;
		}

		/// <summary>
		/// Compresses Count bytes of Source from Offset into one zlib stream.
		/// </summary>
		protected byte[] ZlibCompress(byte[] Source, int Offset, int Count)
		{
			// zlib's compressBound, with room to spare
			return CallZlib(true, Source, Offset, Count, Count + (Count >> 10) + 64);
		}

		/// <summary>
		/// Inflates Count bytes of Source from Offset, a zlib stream that must give UncompressedSize
		/// bytes.
		/// </summary>
		protected byte[] ZlibDecompress(byte[] Source, int Offset, int Count, int UncompressedSize)
		{
			byte[] Target = CallZlib(false, Source, Offset, Count, UncompressedSize);
			if(Target.Length != UncompressedSize)
				throw new CompressionException("The data inflates to " + Target.Length + " bytes instead of " + UncompressedSize + ".");
			return Target;
		}

		/// <summary>
		/// Reads the source and checks that it is an Unreal package.
		/// </summary>
		protected static byte[] ReadPackage(string SourceFilename)
		{
			byte[] Source = File.ReadAllBytes(SourceFilename);
			if(Source.Length < 4 || ReadUInt32(Source, 0) != U_PKG_MAGIC_NUMBER)
				throw new CompressionException("'" + SourceFilename + "' is not an Unreal package.");
			return Source;
		}

		/// <summary>
		/// Reads a little-endian uint32 at Pos; a file that ends before it is cut off.
		/// </summary>
		internal static uint ReadUInt32(byte[] Data, int Pos)
		{
			if(Pos < 0 || Pos > Data.Length - 4)
				throw new CompressionException("The file is cut off.");
			return BinaryPrimitives.ReadUInt32LittleEndian(Data.AsSpan(Pos));
		}

		/// <summary>
		/// Creates the target and its folder and lets Write fill it. When Write throws or returns
		/// false (cancelled), the partly written target is deleted.
		/// </summary>
		protected static bool WriteTarget(string TargetFilename, Func<BinaryWriter, bool> Write)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TargetFilename)));
			FileStream Target = File.Create(TargetFilename);
			bool bDone = false;
			try
			{
				using(BinaryWriter Writer = new BinaryWriter(Target))
					bDone = Write(Writer);
			}
			finally
			{
				if(!bDone)
					File.Delete(TargetFilename);
			}
			return bDone;
		}
	}
}

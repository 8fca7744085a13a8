/*
 * Defines the library's error types, a two-value signature enum, and the progress callback shape,
 * plus a base class that holds separate compression and decompression progress events. Subscribing
 * and unsubscribing are serialized per instance, and derived classes fire the events through the
 * protected raise helpers. uz1Lib sends each progress report to one of the two events based on a
 * mode flag. Its UT99 and 5678 subclasses implement the two-argument CompressFile by passing a
 * fixed signature to a three-argument overload.
 */
using System;
using System.Runtime.CompilerServices;

namespace uzLib
{
	public class CompressionException : Exception
	{
		private const int Z_OK = 0;
		private const int Z_STREAM_END = 1;
		private const int Z_NEED_DICT = 2;
		private const int Z_ERRNO = -1;
		private const int Z_STREAM_ERROR = -2;
		private const int Z_DATA_ERROR = -3;
		private const int Z_MEM_ERROR = -4;
		private const int Z_BUF_ERROR = -5;
		private const int Z_VERSION_ERROR = -6;

		public CompressionException(string Message) : base(Message)
		{
		}
		/// <summary>
		/// The message is built from the code's name, so -3 gives "zlib error code: Z_DATA_ERROR",
		/// while a code outside the listed constants, such as -7, falls to the default branch and
		/// gives "zlib error code: -7".
		/// </summary>
		public CompressionException(int zlibError) : base("zlib error code: " + GetZlibErrorDesc(zlibError))
		{
		}

		private static string GetZlibErrorDesc(int Error)
		{
			switch(Error)
			{
			case Z_OK:
				return "Z_OK";
			case Z_STREAM_END:
				return "Z_STREAM_END";
			case Z_NEED_DICT:
				return "Z_NEED_DICT";
			case Z_ERRNO:
				return "Z_ERRNO";
			case Z_STREAM_ERROR:
				return "Z_STREAM_ERROR";
			case Z_DATA_ERROR:
				return "Z_DATA_ERROR";
			case Z_MEM_ERROR:
				return "Z_MEM_ERROR";
			case Z_BUF_ERROR:
				return "Z_BUF_ERROR";
			case Z_VERSION_ERROR:
				return "Z_VERSION_ERROR";
			default:
				return Error.ToString();
			}
		}
	}

	public class LoadLibraryException : Exception
	{
		public LoadLibraryException(string Message) : base(Message)
		{
		}
	}


	public enum EMUz1Signature
	{
		UMSIG_UT99 = 1234,
		UMSIG_5678 = 5678
	}

	/// <summary>
	/// bCancel is passed by reference, so a handler's assignment is visible to the caller after the
	/// call returns.
	/// </summary>
	public delegate void uzUpdateEventHandler(uint ReadBytes, uint TotalByteCount, string Message, ref bool bCancel);


	public abstract partial class UCompressBase
	{
		private const uint U_PKG_MAGIC_NUMBER = 0x9E2A83C1;

		private uzUpdateEventHandler m_CompressionUpdateEvent;
		private uzUpdateEventHandler m_DecompressionUpdateEvent;
		private unsafe HINSTANCE__* m_hZlibDLL;

		public event uzUpdateEventHandler CompressionUpdateEvent
		{
			// Synchronized locks on the instance, so concurrent Combine and Remove calls cannot
			// overwrite each other's result and lose a subscription.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_CompressionUpdateEvent = (uzUpdateEventHandler)Delegate.Combine(m_CompressionUpdateEvent, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_CompressionUpdateEvent = (uzUpdateEventHandler)Delegate.Remove(m_CompressionUpdateEvent, value);
			}
		}

		/// <summary>
		/// The delegate is copied to a local first, so a concurrent remove between the null check
		/// and the call cannot leave a null to invoke. In a multicast chain, every handler gets the
		/// same bCancel reference, so later handlers see earlier writes.
		/// </summary>
		protected void raise_CompressionUpdateEvent(uint ReadBytes, uint TotalByteCount, string Message, ref bool bCancel)
		{
			uzUpdateEventHandler e = m_CompressionUpdateEvent;

			if(e != null)
				e(ReadBytes, TotalByteCount, Message, ref bCancel);
		}

		public event uzUpdateEventHandler DecompressionUpdateEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_DecompressionUpdateEvent = (uzUpdateEventHandler)Delegate.Combine(m_DecompressionUpdateEvent, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_DecompressionUpdateEvent = (uzUpdateEventHandler)Delegate.Remove(m_DecompressionUpdateEvent, value);
			}
		}

		protected void raise_DecompressionUpdateEvent(uint ReadBytes, uint TotalByteCount, string Message, ref bool bCancel)
		{
			uzUpdateEventHandler e = m_DecompressionUpdateEvent;

			if(e != null)
				e(ReadBytes, TotalByteCount, Message, ref bCancel);
		}

		public unsafe UCompressBase()
		{
			m_CompressFunc = 0;
			m_DecompressFunc = 0;
			m_hZlibDLL = null;
		}

		public abstract bool CompressFile(string SourceFilename, string TargetFilename);
		public abstract bool DecompressFile(string SourceFilename, string TargetFilename);
	}


	public partial class uz1Lib : UCompressBase
	{
		private bool m_bInCompressionMode;

		public uz1Lib()
		{
			m_bInCompressionMode = false;
		}

		/// <summary>
		/// With error set to true, calling this through a uz1Lib-typed reference fails to compile.
		/// A call through a UCompressBase reference still compiles, and it throws at run time
		/// unless a subclass overrides the method.
		/// </summary>
		[Obsolete("Use the overloaded method (which accepts a version) or the uz1Lib_UT99/uz1Lib_5678 classes.", true)]
		public override bool CompressFile(string SourceFilename, string TargetFilename)
		{
			throw new NotImplementedException("Use the overloaded method (which accepts a version) or the uz1Lib_UT99/uz1Lib_5678 classes.");
		}

		/// <summary>
		/// The constructor sets the mode flag to false, so reports go to DecompressionUpdateEvent
		/// until something sets the flag to true.
		/// </summary>
		internal void CallUzUpdateEvent(uint CurStatus, uint CompletedStatus, string Message, ref bool bCancel)
		{
			if(m_bInCompressionMode)
			{
				raise_CompressionUpdateEvent(CurStatus, CompletedStatus, Message, ref bCancel);
			}
			else
			{
				raise_DecompressionUpdateEvent(CurStatus, CompletedStatus, Message, ref bCancel);
			}
		}
	}


	public class uz1Lib_UT99 : uz1Lib
	{
		public override bool CompressFile(string SourceFilename, string TargetFilename)
		{
			return CompressFile(SourceFilename, TargetFilename, EMUz1Signature.UMSIG_UT99);
		}
	}


	public class uz1Lib_5678 : uz1Lib
	{
		public override bool CompressFile(string SourceFilename, string TargetFilename)
		{
			return CompressFile(SourceFilename, TargetFilename, EMUz1Signature.UMSIG_5678);
		}
	}


	public partial class uz2Lib : UCompressBase
	{
		/// <summary>
		/// The compressed block limit is 328 bytes larger than the 32768-byte uncompressed block.
		/// </summary>
		private const int COMPR_BLOCK_SIZE = 33096;
		private const int UNCOMPR_BLOCK_SIZE = 1024*32;

		public uz2Lib()
		{
		}
	}


	public partial class uz3Lib : UCompressBase
	{
		private const uint UZ3_MAGIC_NUMBER = 0x0000162E;

		public uz3Lib()
		{
		}
	}
}

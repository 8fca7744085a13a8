using System;
using System.IO;
using System.Text;

namespace uzLib
{
	public partial class uz1Lib
	{
		/// <summary>
		/// Compresses the file into the .uz format with the given signature, storing the source's
		/// file name.
		/// </summary>
		public bool CompressFile(string SourceFilename, string TargetFilename, EMUz1Signature Signature)
		{
			Func<byte[], byte[]>[] Stages = GetStages((int)Signature, true);
			if(Stages == null)
				throw new ArgumentOutOfRangeException("Signature");
			byte[] Data = File.ReadAllBytes(SourceFilename);

			m_bInCompressionMode = true;
			return WriteTarget(TargetFilename, Writer =>
			{
				if(!RunStages(Stages, ref Data))
					return false;
				Writer.Write((int)Signature);
				WriteName(Writer, Path.GetFileName(SourceFilename));
				Writer.Write(Data);
				return true;
			});
		}

		/// <summary>
		/// Decompresses a .uz file of either signature; the stored file name is skipped.
		/// </summary>
		public override bool DecompressFile(string SourceFilename, string TargetFilename)
		{
			byte[] Source = File.ReadAllBytes(SourceFilename);
			Func<byte[], byte[]>[] Stages = GetStages((int)ReadUInt32(Source, 0), false);
			if(Stages == null)
				throw new CompressionException("'" + SourceFilename + "' is not a .uz file.");
			byte[] Data = Source.AsSpan(SkipName(Source, 4)).ToArray();

			m_bInCompressionMode = false;
			return WriteTarget(TargetFilename, Writer =>
			{
				if(!RunStages(Stages, ref Data))
					return false;
				Writer.Write(Data);
				return true;
			});
		}

		/// <summary>
		/// The chain of stages of a signature, backwards for decompression; null for another
		/// signature.
		/// </summary>
		private static Func<byte[], byte[]>[] GetStages(int Signature, bool bCompress)
		{
			switch(Signature)
			{
			case (int)EMUz1Signature.UMSIG_UT99:
				if(bCompress)
					return new Func<byte[], byte[]>[] { uz1Stages.RleEncode, uz1Stages.BwtEncode, uz1Stages.MtfEncode, uz1Stages.HuffmanEncode };
				return new Func<byte[], byte[]>[] { uz1Stages.HuffmanDecode, uz1Stages.MtfDecode, uz1Stages.BwtDecode, uz1Stages.RleDecode };
			case (int)EMUz1Signature.UMSIG_5678:
				if(bCompress)
					return new Func<byte[], byte[]>[] { uz1Stages.RleEncode, uz1Stages.BwtEncode, uz1Stages.MtfEncode, uz1Stages.RleEncode, uz1Stages.HuffmanEncode };
				return new Func<byte[], byte[]>[] { uz1Stages.HuffmanDecode, uz1Stages.RleDecode, uz1Stages.MtfDecode, uz1Stages.BwtDecode, uz1Stages.RleDecode };
			default:
				return null;
			}
		}

		/// <summary>
		/// Passes Data through each stage, reporting after each one; false when a handler cancels.
		/// </summary>
		private bool RunStages(Func<byte[], byte[]>[] Stages, ref byte[] Data)
		{
			bool bCancel = false;
			foreach(Func<byte[], byte[]> Stage in Stages)
			{
				uint StageBytes = (uint)Data.Length;
				Data = Stage(Data);
				CallUzUpdateEvent(StageBytes, StageBytes, Stage.Method.Name, ref bCancel);
				if(bCancel)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Writes the name as a compact index that counts the closing zero, then 8-bit characters,
		/// or UTF-16 code units (negative count) when a character is 0x80 or above.
		/// </summary>
		private static void WriteName(BinaryWriter Writer, string Name)
		{
			bool bAnsi = true;
			foreach(char Character in Name)
				bAnsi &= Character < 0x80;

			uint Value = (uint)Name.Length + 1;
			Writer.Write((byte)((bAnsi ? 0 : 0x80u) | (Value >= 0x40 ? 0x40u : 0) | (Value & 0x3F)));
			for(Value >>= 6; Value != 0; Value >>= 7)
				Writer.Write((byte)((Value >= 0x80 ? 0x80u : 0) | (Value & 0x7F)));

			if(bAnsi)
				Writer.Write(Encoding.ASCII.GetBytes(Name + "\0"));
			else
				Writer.Write(Encoding.Unicode.GetBytes(Name + "\0"));
		}

		/// <summary>
		/// Skips the stored name that starts at Pos and returns where the data starts.
		/// </summary>
		private static int SkipName(byte[] Source, int Pos)
		{
			if(Pos >= Source.Length)
				throw new CompressionException("The file is cut off.");
			byte First = Source[Pos++];
			long Count = First & 0x3F;
			bool bMore = (First & 0x40) != 0;
			for(int Shift = 6; bMore && Shift < 34; Shift += 7)
			{
				if(Pos >= Source.Length)
					throw new CompressionException("The file is cut off.");
				Count |= (long)(Source[Pos] & 0x7F) << Shift;
				bMore = (Source[Pos++] & 0x80) != 0;
			}
			if(Count == 0)
				throw new CompressionException("The stored file name is invalid.");

			// a negative count gives UTF-16 code units
			Pos += (int)Math.Min(Count * ((First & 0x80) != 0 ? 2 : 1), int.MaxValue - Pos);
			if(Pos > Source.Length)
				throw new CompressionException("The file is cut off.");
			return Pos;
		}
	}
}

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

namespace uzLib
{
	/// <summary>
	/// The stages of the .uz format: run length (lead 5), block sort, move to front and Huffman.
	/// Each stage takes the whole output of the one before.
	/// </summary>
	internal static class uz1Stages
	{
		private const int RLE_LEAD = 5;
		private const int BWT_BLOCK_SIZE = 0x40000;

		/// <summary>
		/// A node of the Huffman tree: a leaf holds Value, any other node its two children.
		/// </summary>
		private class HuffmanNode
		{
			public int Count;
			public byte Value;
			public HuffmanNode Child0;
			public HuffmanNode Child1;
		}

		/// <summary>
		/// Writes each run of at most 255 equal bytes as the byte up to RLE_LEAD times, followed by
		/// the run's length when it reaches RLE_LEAD.
		/// </summary>
		public static byte[] RleEncode(byte[] Data)
		{
			MemoryStream Output = new MemoryStream();
			byte Current = 0;
			int Run = 0;
			foreach(byte Value in Data)
			{
				if(Value != Current || Run == 255)
				{
					WriteRun(Output, Current, Run);
					Current = Value;
					Run = 0;
				}
				Run++;
			}
			WriteRun(Output, Current, Run);
			return Output.ToArray();
		}

		private static void WriteRun(MemoryStream Output, byte Value, int Run)
		{
			for(int i = 0; i < Math.Min(Run, RLE_LEAD); i++)
				Output.WriteByte(Value);
			if(Run >= RLE_LEAD)
				Output.WriteByte((byte)Run);
		}

		/// <summary>
		/// Copies the bytes; after RLE_LEAD equal ones, the next byte is the run's length.
		/// </summary>
		public static byte[] RleDecode(byte[] Data)
		{
			MemoryStream Output = new MemoryStream();
			byte Current = 0;
			int Count = 0;
			for(int Pos = 0; Pos < Data.Length; Pos++)
			{
				Output.WriteByte(Data[Pos]);
				Count = (Data[Pos] == Current) ? Count + 1 : 1;
				Current = Data[Pos];
				if(Count == RLE_LEAD)
				{
					if(++Pos >= Data.Length)
						throw new CompressionException("The file is cut off.");
					if(Data[Pos] < 2)
						throw new CompressionException("Invalid run length.");
					for(int i = RLE_LEAD; i < Data[Pos]; i++)
						Output.WriteByte(Current);
					Count = 0;
				}
			}
			return Output.ToArray();
		}

		/// <summary>
		/// Block-sorts each block of at most BWT_BLOCK_SIZE bytes: its size, the rows of position 1
		/// and 0, then the byte before each sorted position.
		/// </summary>
		public static byte[] BwtEncode(byte[] Data)
		{
			MemoryStream Output = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Output);
			for(int Start = 0; Start < Data.Length; Start += BWT_BLOCK_SIZE)
			{
				int Size = Math.Min(BWT_BLOCK_SIZE, Data.Length - Start);
				int[] Positions = new int[Size + 1];
				for(int i = 0; i <= Size; i++)
					Positions[i] = i;

				// positions compare by their bytes over the shorter length, then the smaller first
				Array.Sort(Positions, (A, B) =>
				{
					int Length = Size - Math.Max(A, B);
					int Result = Data.AsSpan(Start + A, Length).SequenceCompareTo(Data.AsSpan(Start + B, Length));
					return (Result != 0) ? Result : A.CompareTo(B);
				});

				Writer.Write(Size);
				Writer.Write(Array.IndexOf(Positions, 1));
				Writer.Write(Array.IndexOf(Positions, 0));
				foreach(int Position in Positions)
					Writer.Write(Data[Start + Math.Max(Position - 1, 0)]);
			}
			return Output.ToArray();
		}

		/// <summary>
		/// Undoes the block sort, the byte at row Last counting as a symbol after all others.
		/// </summary>
		public static byte[] BwtDecode(byte[] Data)
		{
			MemoryStream Output = new MemoryStream();
			for(int Pos = 0; Pos < Data.Length; )
			{
				uint Size = UCompressBase.ReadUInt32(Data, Pos);
				uint First = UCompressBase.ReadUInt32(Data, Pos + 4);
				uint Last = UCompressBase.ReadUInt32(Data, Pos + 8);
				Pos += 12;
				if(Size > BWT_BLOCK_SIZE || First > Size || Last > Size)
					throw new CompressionException("Block sizes out of range.");
				if(Size >= Data.Length - Pos)
					throw new CompressionException("The file is cut off.");

				// Totals[Symbol] becomes the count of smaller symbols, then counts up while Next is filled
				int[] Totals = new int[257];
				for(int i = 0; i <= Size; i++)
					Totals[(i == Last) ? 256 : Data[Pos + i]]++;
				for(int Symbol = 0, Sum = 0; Symbol < 257; Symbol++)
				{
					Sum += Totals[Symbol];
					Totals[Symbol] = Sum - Totals[Symbol];
				}
				int[] Next = new int[Size + 1];
				for(int i = 0; i <= Size; i++)
					Next[Totals[(i == Last) ? 256 : Data[Pos + i]]++] = i;

				for(int i = (int)First, Count = 0; Count < Size; Count++, i = Next[i])
					Output.WriteByte(Data[Pos + i]);
				Pos += (int)Size + 1;
			}
			return Output.ToArray();
		}

		public static byte[] MtfEncode(byte[] Data)
		{
			return MoveToFront(Data, true);
		}

		public static byte[] MtfDecode(byte[] Data)
		{
			return MoveToFront(Data, false);
		}

		/// <summary>
		/// Codes each byte as its index in a list of the byte values, then moves it to the front.
		/// </summary>
		private static byte[] MoveToFront(byte[] Data, bool bEncode)
		{
			byte[] List = new byte[256];
			for(int i = 0; i < 256; i++)
				List[i] = (byte)i;

			byte[] Output = new byte[Data.Length];
			for(int Pos = 0; Pos < Data.Length; Pos++)
			{
				int Index = bEncode ? Array.IndexOf(List, Data[Pos]) : Data[Pos];
				byte Value = List[Index];
				Output[Pos] = bEncode ? (byte)Index : Value;
				Array.Copy(List, 0, List, 1, Index);
				List[0] = Value;
			}
			return Output;
		}

		/// <summary>
		/// Writes the byte count, then a bit stream of the tree and each byte's code.
		/// </summary>
		public static byte[] HuffmanEncode(byte[] Data)
		{
			List<HuffmanNode> Nodes = new List<HuffmanNode>();
			for(int i = 0; i < 256; i++)
				Nodes.Add(new HuffmanNode { Value = (byte)i });
			foreach(byte Value in Data)
				Nodes[Value].Count++;
			while(Nodes.Count > 1 && Nodes[Nodes.Count - 1].Count == 0)
				Nodes.RemoveAt(Nodes.Count - 1);

			// joins the last two entries and inserts the node before the first smaller count
			while(Nodes.Count > 1)
			{
				HuffmanNode Node = new HuffmanNode { Child0 = Nodes[Nodes.Count - 1], Child1 = Nodes[Nodes.Count - 2] };
				Node.Count = Node.Child0.Count + Node.Child1.Count;
				Nodes.RemoveRange(Nodes.Count - 2, 2);
				int Index = Nodes.FindIndex(Entry => Entry.Count < Node.Count);
				Nodes.Insert((Index < 0) ? Nodes.Count : Index, Node);
			}

			byte[] Header = new byte[4];
			BinaryPrimitives.WriteInt32LittleEndian(Header, Data.Length);
			List<byte> Output = new List<byte>(Header);
			long Bit = 32;
			bool[][] Codes = new bool[256][];
			WriteTree(Nodes[0], new List<bool>(), Codes, Output, ref Bit);
			foreach(byte Value in Data)
				foreach(bool Set in Codes[Value])
					WriteBit(Output, ref Bit, Set);
			return Output.ToArray();
		}

		/// <summary>
		/// Writes Node's subtree and notes each leaf's code, the child numbers on Path.
		/// </summary>
		private static void WriteTree(HuffmanNode Node, List<bool> Path, bool[][] Codes, List<byte> Output, ref long Bit)
		{
			WriteBit(Output, ref Bit, Node.Child0 != null);
			if(Node.Child0 == null)
			{
				for(int i = 0; i < 8; i++)
					WriteBit(Output, ref Bit, ((Node.Value >> i) & 1) != 0);
				Codes[Node.Value] = Path.ToArray();
				return;
			}
			Path.Add(false);
			WriteTree(Node.Child0, Path, Codes, Output, ref Bit);
			Path[Path.Count - 1] = true;
			WriteTree(Node.Child1, Path, Codes, Output, ref Bit);
			Path.RemoveAt(Path.Count - 1);
		}

		private static void WriteBit(List<byte> Output, ref long Bit, bool Set)
		{
			if((Bit & 7) == 0)
				Output.Add(0);
			if(Set)
				Output[Output.Count - 1] |= (byte)(1 << (int)(Bit & 7));
			Bit++;
		}

		/// <summary>
		/// Reads the byte count and the tree, then decodes that many bytes.
		/// </summary>
		public static byte[] HuffmanDecode(byte[] Data)
		{
			uint Total = UCompressBase.ReadUInt32(Data, 0);
			long Bit = 32;
			HuffmanNode Root = ReadTree(Data, ref Bit, 0);
			// each code but the root leaf's takes at least one bit
			if(Total > int.MaxValue || (Root.Child0 != null && Total > Data.Length * 8L - Bit))
				throw new CompressionException("The byte count is out of range.");

			byte[] Output = new byte[Total];
			for(int Pos = 0; Pos < Total; Pos++)
			{
				HuffmanNode Node = Root;
				while(Node.Child0 != null)
					Node = ReadBit(Data, ref Bit) ? Node.Child1 : Node.Child0;
				Output[Pos] = Node.Value;
			}
			return Output;
		}

		private static HuffmanNode ReadTree(byte[] Data, ref long Bit, int Depth)
		{
			if(Depth > 256)
				throw new CompressionException("The Huffman tree is invalid.");
			HuffmanNode Node = new HuffmanNode();
			if(ReadBit(Data, ref Bit))
			{
				Node.Child0 = ReadTree(Data, ref Bit, Depth + 1);
				Node.Child1 = ReadTree(Data, ref Bit, Depth + 1);
			}
			else
			{
				for(int i = 0; i < 8; i++)
					if(ReadBit(Data, ref Bit))
						Node.Value |= (byte)(1 << i);
			}
			return Node;
		}

		private static bool ReadBit(byte[] Data, ref long Bit)
		{
			if((Bit >> 3) >= Data.Length)
				throw new CompressionException("The file is cut off.");
			bool Set = ((Data[Bit >> 3] >> (int)(Bit & 7)) & 1) != 0;
			Bit++;
			return Set;
		}
	}
}

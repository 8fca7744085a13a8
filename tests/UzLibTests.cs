/*
 * Round-trips files through the uz1 variants, uz2 and uz3 in a temporary folder created on first
 * write. The tests check exact uz1 output, the count of progress reports, the stored source name,
 * refusal of non-package, missing and damaged input, and that cancelling leaves no target.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using uzLib;
using Xunit;

public class UzLibTests : IDisposable
{
	/// <summary>
	/// Expected compressed files, as lowercase hex, for the 36-byte input at 769, one for each uz1
	/// signature.
	/// </summary>
	private const string VECTOR_1234 = "d204000004542e75001f0000000b98c04580f0f0ffffffffffffffffff03f3c54b172e5bb464c172c54a152a53a44481f2c44913264b94244172c448112243840401f2c3470f1e3b74e4c071c3460d1a3364c480f1c2450b162b54a44071c244091223448400f1c143070e1b3464c070c142050a1324fe4b80e080810204065aa030070d18121306406733dbecdcffaa9c";
	private const string VECTOR_5678 = "2e16000004542e75001b0000000bb8050a8909fbffffffffffffffffff07e68b972e5cb668c982e58a952a54a6488902e58993264c96284982e48891224486080902e4878f1e3c76e8c881e3868d1a3466c88801e3858b162c56a84881e28489122446880801e283870e1c3668c880e182850a14264810f89700c1010305080ccc4103864580f000c064c96e56ea4bdf9e";

	private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "uzLibTests-" + Guid.NewGuid());

	public void Dispose()
	{
		// Only WriteFile creates the folder, so it may not exist.
		if(Directory.Exists(m_Folder))
			Directory.Delete(m_Folder, true);
	}

	private string FilePath(string Name)
	{
		return Path.Combine(m_Folder, Name);
	}

	private string WriteFile(string Name, byte[] Data)
	{
		Directory.CreateDirectory(m_Folder);
		File.WriteAllBytes(FilePath(Name), Data);
		return FilePath(Name);
	}

	/// <summary>
	/// An Unreal package of Size bytes: random bytes, names, and runs of equal bytes up to 1000 long.
	/// </summary>
	private static byte[] MakePackage(int Size)
	{
		// Seeding with Size makes equal sizes give equal bytes, so each run sees the same data.
		Random Random = new Random(Size);
		MemoryStream Data = new MemoryStream();
		Data.Write(new byte[] { 0xC1, 0x83, 0x2A, 0x9E });
		// Each round appends random bytes, a run of one value from 0 to 2 (1000 long in about one
		// round out of twenty), and repeated names. The stream is then cut back to exactly Size.
		while(Data.Length < Size)
		{
			byte[] Chunk = new byte[Random.Next(1, 300)];
			Random.NextBytes(Chunk);
			Data.Write(Chunk);
			Data.Write(Enumerable.Repeat((byte)Random.Next(3), Random.Next(20) == 0 ? 1000 : Random.Next(1, 12)).ToArray());
			Data.Write(Encoding.ASCII.GetBytes("Core.Object Engine.Actor "));
		}
		Data.SetLength(Size);
		return Data.ToArray();
	}

	private static UCompressBase CreateLib(string Format)
	{
		switch(Format)
		{
		case "uz1234":
			return new uz1Lib_UT99();
		case "uz5678":
			return new uz1Lib_5678();
		case "uz2":
			return new uz2Lib();
		default:
			// Any other name, "uz3" included, gives uz3Lib.
			return new uz3Lib();
		}
	}

	[Theory]
	[InlineData(EMUz1Signature.UMSIG_UT99, VECTOR_1234)]
	[InlineData(EMUz1Signature.UMSIG_5678, VECTOR_5678)]
	public void Uz1TestVectorsAreWrittenAndReadByteForByte(EMUz1Signature Signature, string Vector)
	{
		string Source = WriteFile("T.u", Encoding.ASCII.GetBytes("aaaaaaaaaaaabbbbbbbbbbbbaaaaaaaaaaaa"));

		Assert.True(new uz1Lib().CompressFile(Source, FilePath("T.uz"), Signature));
		// The signature chosen here selects which vector the output must match byte for byte.
		Assert.Equal(Vector, Convert.ToHexString(File.ReadAllBytes(FilePath("T.uz"))).ToLowerInvariant());

		// The vector is decompressed directly, so reading is checked apart from writing, without
		// naming a signature.
		File.WriteAllBytes(FilePath("V.uz"), Convert.FromHexString(Vector));
		Assert.True(new uz1Lib().DecompressFile(FilePath("V.uz"), FilePath("V.u")));
		Assert.Equal(File.ReadAllBytes(Source), File.ReadAllBytes(FilePath("V.u")));
	}

	/// <summary>
	/// 300000 bytes take two uz1 block-sort blocks and ten uz2 blocks.
	/// </summary>
	[Theory]
	[InlineData("uz1234", 4)]
	[InlineData("uz5678", 5)]
	[InlineData("uz2", 10)]
	[InlineData("uz3", 1)]
	public void RoundTripReportsEachBlockOrStage(string Format, int Reports)
	{
		byte[] Package = MakePackage(300000);
		string Source = WriteFile("Big.u", Package);
		UCompressBase Lib = CreateLib(Format);
		int CompressionReports = 0;
		int DecompressionReports = 0;
		Lib.CompressionUpdateEvent += (uint ReadBytes, uint Total, string Message, ref bool bCancel) => CompressionReports++;
		Lib.DecompressionUpdateEvent += (uint ReadBytes, uint Total, string Message, ref bool bCancel) => DecompressionReports++;

		// The "new" folder doesn't exist yet; WriteTarget creates it.
		Assert.True(Lib.CompressFile(Source, FilePath("new/Big.uz")));
		Assert.True(Lib.DecompressFile(FilePath("new/Big.uz"), FilePath("Big2.u")));

		Assert.Equal(Package, File.ReadAllBytes(FilePath("Big2.u")));
		Assert.Equal(Reports, CompressionReports);
		Assert.Equal(Reports, DecompressionReports);
	}

	/// <summary>
	/// The name's compact index counts the closing zero, and is negative for UTF-16.
	/// </summary>
	[Theory]
	[InlineData("Engine.u", "09")]
	[InlineData("AnUnrealPackageWithAVeryLongNameThatNeedsASecondByteInItsCount_____.u", "4601")]
	[InlineData("\u00dcnreal.u", "89")]
	public void Uz1StoresTheSourceName(string Name, string CountHex)
	{
		byte[] Package = MakePackage(2000);
		string Source = WriteFile(Name, Package);
		Assert.True(new uz1Lib().CompressFile(Source, FilePath("Name.uz"), EMUz1Signature.UMSIG_5678));

		byte[] Compressed = File.ReadAllBytes(FilePath("Name.uz"));
		// Names with a character of 0x80 or above are stored as UTF-16, others as ASCII, each with
		// its closing zero.
		Encoding NameEncoding = Name.Any(Character => Character >= 0x80) ? Encoding.Unicode : Encoding.ASCII;
		// "Engine.u" has 8 characters, 9 with the zero, so 09. The long name counts 69 + 1 = 70,
		// which takes two bytes. "Ünreal.u" counts 9 and is negative, so 89.
		byte[] Expected = Convert.FromHexString(CountHex).Concat(NameEncoding.GetBytes(Name + "\0")).ToArray();
		// The count and name follow the first four bytes of the file.
		Assert.Equal(Expected, Compressed.Skip(4).Take(Expected.Length));

		Assert.True(new uz1Lib().DecompressFile(FilePath("Name.uz"), FilePath("Name2.u")));
		Assert.Equal(Package, File.ReadAllBytes(FilePath("Name2.u")));
	}

	[Theory]
	[InlineData("uz2")]
	[InlineData("uz3")]
	public void CompressionRefusesAFileThatIsNoPackageOrMissing(string Format)
	{
		string Source = WriteFile("Text.txt", Encoding.ASCII.GetBytes("not a package"));

		// The source lacks the package header, so CompressFile throws and no target is left.
		Assert.Throws<CompressionException>(() => CreateLib(Format).CompressFile(Source, FilePath("Text.uz")));
		Assert.False(File.Exists(FilePath("Text.uz")));
		// A missing source fails in reading with an IOException subtype.
		Assert.ThrowsAny<IOException>(() => CreateLib(Format).CompressFile(FilePath("Missing.u"), FilePath("Missing.uz")));
	}

	/// <summary>
	/// Writes Value at Offset of a compressed 70000-byte package (none where Offset is negative),
	/// cuts Cut bytes off its end, and decompresses it.
	/// </summary>
	[Theory]
	[InlineData("uz1234", 0, 4321u, 0)]
	[InlineData("uz1234", -1, 0u, 10)]
	[InlineData("uz5678", 4, 0u, 0)]
	[InlineData("uz2", 0, 0u, 0)]
	[InlineData("uz2", 0, 33097u, 0)]
	[InlineData("uz2", 4, 32769u, 0)]
	[InlineData("uz2", 4, 32767u, 0)]
	[InlineData("uz2", 8, 0xFFFFFFFFu, 0)]
	[InlineData("uz2", -1, 0u, 10)]
	[InlineData("uz3", 0, 0x162Fu, 0)]
	[InlineData("uz3", 4, 70001u, 0)]
	[InlineData("uz3", -1, 0u, 10)]
	public void DecompressionRefusesAFileOfAnotherFormat(string Format, int Offset, uint Value, int Cut)
	{
		UCompressBase Lib = CreateLib(Format);
		// A file that compresses correctly is damaged afterwards, so each case tests only the
		// failure on reading.
		Assert.True(Lib.CompressFile(WriteFile("Package.u", MakePackage(70000)), FilePath("Package.uz")));
		byte[] Compressed = File.ReadAllBytes(FilePath("Package.uz"));
		if(Offset >= 0)
			BitConverter.GetBytes(Value).CopyTo(Compressed, Offset);
		WriteFile("Damaged.uz", Compressed.Take(Compressed.Length - Cut).ToArray());

		Assert.Throws<CompressionException>(() => Lib.DecompressFile(FilePath("Damaged.uz"), FilePath("Damaged.u")));
		// WriteTarget deletes the partly written target when decompression throws.
		Assert.False(File.Exists(FilePath("Damaged.u")));
	}

	[Theory]
	[InlineData("uz1234", true)]
	[InlineData("uz1234", false)]
	[InlineData("uz2", true)]
	[InlineData("uz2", false)]
	[InlineData("uz3", true)]
	[InlineData("uz3", false)]
	public void CancelReturnsFalseAndLeavesNoTarget(string Format, bool bCompress)
	{
		UCompressBase Lib = CreateLib(Format);
		string Source = WriteFile("Package.u", MakePackage(70000));
		// Compressing first gives the decompression case its input.
		Assert.True(Lib.CompressFile(Source, FilePath("Package.uz")));
		// Cancels at the first report, so the call returns false and WriteTarget deletes the
		// target.
		uzUpdateEventHandler Cancel = (uint ReadBytes, uint Total, string Message, ref bool bCancel) => bCancel = true;

		bool bResult;
		if(bCompress)
		{
			Lib.CompressionUpdateEvent += Cancel;
			bResult = Lib.CompressFile(Source, FilePath("Result"));
		}
		else
		{
			Lib.DecompressionUpdateEvent += Cancel;
			bResult = Lib.DecompressFile(FilePath("Package.uz"), FilePath("Result"));
		}
		Assert.False(bResult);
		Assert.False(File.Exists(FilePath("Result")));
	}
}

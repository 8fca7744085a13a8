/*
 * Compresses or decompresses one file with the library picked by name, printing every progress
 * report it gets. Any first argument other than "compress" decompresses.
 */
using System;
using uzLib;

/// <summary>
/// Compresses or decompresses one file: compress|decompress uz1234|uz5678|uz2|uz3 SOURCE TARGET
/// </summary>
public static class Program
{
	public static int Main(string[] Args)
	{
		if(Args.Length != 4)
		{
			Console.WriteLine("Usage: compress|decompress uz1234|uz5678|uz2|uz3 SOURCE TARGET");
			return 2;
		}

		UCompressBase Lib;
		switch(Args[1])
		{
		case "uz1234":
			Lib = new uz1Lib_UT99();
			break;
		case "uz5678":
			Lib = new uz1Lib_5678();
			break;
		case "uz2":
			Lib = new uz2Lib();
			break;
		case "uz3":
			Lib = new uz3Lib();
			break;
		default:
			Console.WriteLine("Unknown format: " + Args[1]);
			return 2;
		}

		// bCancel is never set, so the operation always runs to its end.
		uzUpdateEventHandler Print = (uint ReadBytes, uint TotalByteCount, string Message, ref bool bCancel) =>
			Console.WriteLine(Message + ": " + ReadBytes + " of " + TotalByteCount + " bytes");
		Lib.CompressionUpdateEvent += Print;
		Lib.DecompressionUpdateEvent += Print;

		try
		{
			bool bResult = (Args[0] == "compress") ? Lib.CompressFile(Args[2], Args[3]) : Lib.DecompressFile(Args[2], Args[3]);
			Console.WriteLine("Result: " + bResult);
			return bResult ? 0 : 1;
		}
		catch(Exception Caught)
		{
			Console.WriteLine("Failed: " + Caught.Message);
			return 1;
		}
	}
}

/*
 * Opens one section of an Ini-File from the command line, then reads, lists or writes a string
 * record or a CAddress record in it. Exit codes are 2 for bad usage, 1 when opening fails or the
 * operation's result is not M_RR_SUCCESS, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using IniFileWrapper;

/*! An address, written to a record as (Host=...,Port=...) */
public class CAddress
{
	[IniInOut] public string Host;
	[IniInOut] public int Port;
}

/*! Reads and writes records of one section of an Ini-File */
public static class Program
{
	private const string USAGE = "Usage: FILE SECTION get NAME | set NAME VALUE | list NAME | get-address NAME | set-address NAME HOST PORT";

	public static int Main(string[] Args)
	{
		if(Args.Length < 4)
		{
			Console.WriteLine(USAGE);
			return 2;
		}

		// Leaving the using block disposes the wrapper, which writes the file when something
		// changed, because FlushOnClose is on by default.
		using(CIniFileWrapper Wrapper = new CIniFileWrapper())
		{
			EMOpenResult OpenResult = Wrapper.OpenIni(Args[0], Args[1]);
			if(OpenResult!=EMOpenResult.M_OR_SUCCESS)
			{
				Console.WriteLine(OpenResult);
				return 1;
			}

			EMOpResult Result;
			switch(Args[2])
			{
			case "get":
				// When the record is missing, ReadRecord leaves Value null, so an empty line is
				// printed before the result code.
				string Value = null;
				Result = Wrapper.ReadRecord(Args[3], ref Value);
				Console.WriteLine(Value);
				break;
			case "set":
				// WriteRecord fails when the used section doesn't exist, so the section is created
				// first; when it already exists, the failing result is simply ignored.
				Wrapper.AddNewSection(Args[1]);
				Result = Wrapper.WriteRecord(Args[3], Args[4]);
				break;
			case "list":
				List<string> Values = new List<string>();
				Result = Wrapper.ReadRecords(Args[3], Values);
				Values.ForEach(Console.WriteLine);
				break;
			case "get-address":
				CAddress Address = null;
				Result = Wrapper.ReadRecord(Args[3], ref Address);
				if(Address!=null)
					Console.WriteLine(Address.Host + ":" + Address.Port);
				break;
			case "set-address":
				Wrapper.AddNewSection(Args[1]);
				Result = Wrapper.WriteRecord(Args[3], new CAddress { Host = Args[4], Port = int.Parse(Args[5]) });
				break;
			default:
				Console.WriteLine(USAGE);
				return 2;
			}
			Console.WriteLine(Result);
			return (Result==EMOpResult.M_RR_SUCCESS) ? 0 : 1;
		}
	}
}

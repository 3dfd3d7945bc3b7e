// The example host: does Unity's part for the game (filled by the start issue).
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("host");
		return 0;
	}
}

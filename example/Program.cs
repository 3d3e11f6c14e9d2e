using System;

/// <summary>
/// The start: loads the example scene and reads commands from standard input, one a line.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Host.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string output = Host.Run(line);
			if (output != "") Console.WriteLine(output);
		}
	}
}

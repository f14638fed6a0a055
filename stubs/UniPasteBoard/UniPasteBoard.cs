// Stands in for the UniPasteBoard clipboard plug-in. There is no device clipboard here: the text to copy
// is printed on standard output.
using System;

public class UniPasteBoard
{
	public static void SetClipBoardString(string text)
	{
		Console.WriteLine("[UniPasteBoard] SetClipBoardString " + text);
	}
}

/*
 * Declares the JSON text output modes and the JSON node kinds, with Custom at 0xFF.
 */
using System;

namespace SimpleJSON
{
	public enum JSONTextMode
	{
        Compact,
		Indent
	}

	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
		Custom = 0xFF,
	}
}

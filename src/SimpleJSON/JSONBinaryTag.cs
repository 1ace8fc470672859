/*
 * Enumerates numeric tags, starting at 1, for JSON node kinds: arrays, classes and typed values.
 */
using UnityEngine;

namespace SimpleJSON
{
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
	}
}

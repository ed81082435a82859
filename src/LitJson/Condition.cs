/*
 * Internal enum of five conditions, zero-based, from InArray to Value.
 */
namespace LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}

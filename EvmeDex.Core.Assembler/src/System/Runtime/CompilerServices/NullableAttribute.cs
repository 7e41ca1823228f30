/*
 * Defines an internal attribute that keeps nullability flags as a byte array, built from either
 * one byte or a whole array.
 */
namespace System.Runtime.CompilerServices
{
	/// <summary>Emitted for C# 8 support, ignore.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableAttribute : Attribute
	{
		/// <summary>
		/// Wraps the single byte in a one-element array, so NullableFlags has the same array shape
		/// as with the other constructor.
		/// </summary>
		public NullableAttribute(byte c)
		{
			this.NullableFlags = new byte[]
			{
				c
			};
		}
		
		public NullableAttribute(byte[] c)
		{
			// Stores the caller's array reference itself, not a copy.
			this.NullableFlags = c;
		}
		
		public readonly byte[] NullableFlags;
	}
}

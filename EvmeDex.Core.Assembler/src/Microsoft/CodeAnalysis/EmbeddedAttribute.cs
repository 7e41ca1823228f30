/*
 * Empty sealed attribute, internal to this assembly, holding no data.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : System.Attribute
	{
	}
}

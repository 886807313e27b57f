/*
 * Declares the nullable-analysis attribute that marks a method as never returning normally.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	[ExcludeFromCodeCoverage]
	[DebuggerNonUserCode]
	internal sealed class DoesNotReturnAttribute : Attribute
	{
		public DoesNotReturnAttribute()
		{
		}
	}
}

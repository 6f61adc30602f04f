/*
 * A repeatable assembly-level attribute whose constructor ignores the name it receives.
 */
using System;

namespace vc.cppcli.attributes.i
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string name)
		{
		}
	}
}

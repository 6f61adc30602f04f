/*
 * Declares a repeatable assembly-level attribute whose constructor discards the given name.
 */
using System;
using vc.cppcli.attributes.ad;

namespace vc.cppcli.attributes.ad
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string name)
		{
		}
	}
}

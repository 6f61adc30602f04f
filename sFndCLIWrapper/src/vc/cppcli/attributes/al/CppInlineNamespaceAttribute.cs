/*
 * Declares an assembly-level attribute that may be applied many times and keeps nothing of its
 * name argument.
 */
using System;
using vc.cppcli.attributes.al;

namespace vc.cppcli.attributes.al
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string name)
		{
		}
	}
}

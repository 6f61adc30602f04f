/*
 * An eight-byte sequential struct with static helpers that hand raw pointers to Module1's copy and
 * destroy functions.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct exception_ptr
	{
		[SpecialName]
		public static unsafe void ki(exception_ptr* target, exception_ptr* source)
		{
			// With a null target, the copy is skipped entirely.
			if (target != null)
			{
				Module1.__ExceptionPtrCopy(target, source);
			}
		}

		[SpecialName]
		public static unsafe void kj(exception_ptr* target)
		{
			Module1.__ExceptionPtrDestroy(target);
		}
	}
}

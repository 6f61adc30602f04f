/*
 * Declares the managed form of an 8-byte native exception pointer whose copy and destroy steps are
 * passed to native helpers; copying into a null target is skipped, while Destroy passes its target
 * on directly.
 */
using cliext;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using std;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct exception_ptr
	{
		[SpecialName]
		public unsafe static void CopyConstruct(exception_ptr* target, exception_ptr* source)
		{
			if (target != null)
			{
				Module1.__ExceptionPtrCopy((void*)target, (void*)source);
			}
		}

		[SpecialName]
		public unsafe static void Destroy(exception_ptr* target)
		{
			Module1.__ExceptionPtrDestroy((void*)target);
		}
	}
}

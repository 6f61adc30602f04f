/*
 * Provides empty marker classes used as iterator and type tags, a holder for a non-generic
 * comparer, and wrappers for a node's extended, advanced, motion audit and access-info views. The
 * advanced wrapper follows two native pointers stored in the node object and wraps each one
 * separately. The audit wrapper addresses its result data in place. The access-info wrapper copies
 * three small bit fields out of a network status word once, at construction, so later changes to
 * that word are not seen by it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using cliext;

namespace cliext
{
	internal class input_iterator_tag
	{
		/// <summary>
		/// The copy constructor copies nothing, because the tags carry no state.
		/// </summary>
		public input_iterator_tag(input_iterator_tag other)
		{
		}

		public input_iterator_tag()
		{
		}
	}
	internal class output_iterator_tag
	{
		public output_iterator_tag(output_iterator_tag other)
		{
		}

		public output_iterator_tag()
		{
		}
	}
	internal class _Int_iterator_tag
	{
		public _Int_iterator_tag(_Int_iterator_tag other)
		{
		}

		public _Int_iterator_tag()
		{
		}
	}
	internal class empty_tag_a
	{
		public empty_tag_a()
		{
		}
	}
	internal class empty_tag_b
	{
		public empty_tag_b()
		{
		}
	}
	internal class empty_tag_c
	{
		public empty_tag_c()
		{
		}
	}
	internal class empty_tag_d
	{
		public empty_tag_d()
		{
		}
	}
	internal class empty_tag_e
	{
		public empty_tag_e()
		{
		}
	}
	internal class comparer_wrapper
	{
		internal System.Collections.IComparer _Mycomp;

		public comparer_wrapper(System.Collections.IComparer _Comp)
		{
			this._Mycomp = _Comp;
		}
	}
}
namespace sFndCLIWrapper
{
	public partial class cliNodeEx : cliINodeEx
	{
		unsafe private sFnd.INodeEx* myNodeEx;

		unsafe public cliNodeEx(sFnd.INodeEx* val)
		{
			myNodeEx = val;
		}

		private void ReleaseUnmanaged()
		{
		}

		/// <summary>
		/// Only the managed path does any work; with disposing false this returns without touching
		/// native memory.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		public virtual unsafe cliINode Node
		{
			get { return new cliNode(myNodeEx->Node); }
		}
		/// <summary>Nothing to release: the native object belongs to the library.</summary>
		private void DisposeManaged()
		{
		}
	}
	public partial class cliMotionAudit : cliIMotionAudit
	{
		unsafe private sFnd.IMotionAudit* myMotionAudit;

		private cliAuditData m_Results;

		private object m_disposeLock;

		private bool m_isDisposed;

		unsafe public cliMotionAudit(sFnd.IMotionAudit* val)
		{
			myMotionAudit = val;
			// Result data is wrapped in place at an address inside the audit object, not through a
			// stored pointer.
			m_Results = new cliAuditData((_mnAuditData*)((IntPtr)val + 12));
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		public virtual unsafe cliINode Node
		{
			get { return new cliNode(myMotionAudit->Node); }
		}

		public virtual unsafe void Refresh()
		{
			myMotionAudit->Refresh();
			// The results object copies the figures once, so a fresh one is made over the new data.
			m_Results = new cliAuditData((_mnAuditData*)((IntPtr)myMotionAudit + 12));
			GC.KeepAlive(this);
		}

		public virtual cliAuditData Results
		{
			get { return m_Results; }
		}

		public virtual unsafe void SelectTestPoint(cliIMotionAudit._testPoints testPoint, double fullScale, double filterTCmsec)
		{
			myMotionAudit->TestPoint = (int)testPoint;
			GC.KeepAlive(this);
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			m_Results?.Dispose();
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
	public partial class cliNodeAdv : cliINodeAdv
	{
		unsafe private sFnd.INodeAdv* myNodeAdv;

		private cliIAttnNode m_Attn;

		private cliIMotionAudit m_MotionAudit;

		private object m_disposeLock;

		private bool m_isDisposed;

		unsafe public cliNodeAdv(sFnd.INodeAdv* val)
		{
			myNodeAdv = val;
			// Each of these offsets holds a pointer, so it is dereferenced first, giving wrappers
			// over separate native objects rather than over this object's own memory.
			m_Attn = new cliAttnNode(*(sFnd.IAttnNode**)((IntPtr)val + 3 * IntPtr.Size));
			m_MotionAudit = new cliMotionAudit(*(sFnd.IMotionAudit**)((IntPtr)myNodeAdv + 4 * IntPtr.Size));
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		public virtual cliIAttnNode Attn
		{
			get { return m_Attn; }
		}

		public virtual cliIMotionAudit MotionAudit
		{
			get { return m_MotionAudit; }
		}

		public virtual unsafe cliINode Node
		{
			get { return new cliNode(myNodeAdv->Node); }
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			m_Attn?.Dispose();
			m_MotionAudit?.Dispose();
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
	public partial class cliNodeAccessInfo : cliINodeAccessInfo, IDisposable
	{
		private Enum m_appAccess;

		private Enum m_diagAccess;

		private Enum m_networkSource;

		private object m_disposeLock;

		private bool m_isDisposed;

		unsafe public cliNodeAccessInfo(_mnNetStatus* netStatus)
		{
			// Bits 2–3 give the application access level and bits 4–5 the diagnostic level; a
			// status word of 0x36 gives 1 and 3.
			m_appAccess = (Enum)(cliNodeAccessLevel)(*(uint*)netStatus >> 2 & 3);
			m_diagAccess = (Enum)(cliNodeAccessLevel)(*(uint*)netStatus >> 4 & 3);
			// Bits 0–1 give the network source, read unsigned, so 0x36, whose low bits are 10,
			// yields 2.
			m_networkSource = (Enum)(cliNodeNetSource)((*(uint*)netStatus << 30) >> 30);
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		public virtual System.Enum AppAccess
		{
			get { return m_appAccess; }
		}

		public virtual System.Enum DiagAccess
		{
			get { return m_diagAccess; }
		}

		public virtual System.Enum NetSource
		{
			get { return m_networkSource; }
		}
		/// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
		private void DisposeManaged()
		{
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
}

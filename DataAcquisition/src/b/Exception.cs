/*
 * Exception types for a module that fails to load, one of which carries both a primary and a
 * nested exception and serializes both. The file also holds a stack of cleanup handlers that run
 * when the application domain unloads or the process exits. Handlers are added under a shared lock
 * and then run under that same lock, newest first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace b
{
	[Serializable]
	internal class Exception : global::System.Exception
	{
		/// <summary>
		/// This serialization constructor restores the base exception data only.
		/// </summary>
		protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public Exception(string message, global::System.Exception innerException) : base(message, innerException)
		{
		}

		public Exception(string message) : base(message)
		{
		}
	}

	[Serializable]
	internal class ModuleLoadException : global::System.Exception
	{
		/// <summary>
		/// Text that callers can place before a message about a failure raised while handling the
		/// first one.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ModuleLoadException(string message, global::System.Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}
	}

	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// The placeholders are the exception type, its message, the primary (inner) exception text
		/// and the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private global::System.Exception nestedException;

		public global::System.Exception NestedException
		{
			get
			{
				return this.nestedException;
			}

			set
			{
				this.nestedException = value;
			}
		}

		/// <summary>
		/// Reads back the NestedException entry written by GetObjectData, so the entry name and
		/// type must match there.
		/// </summary>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			string name = "NestedException";
			Type typeFromHandle = typeof(global::System.Exception);
			NestedException = (global::System.Exception)info.GetValue(name, typeFromHandle);
		}

		public ModuleLoadExceptionHandlerException(string message, global::System.Exception innerException, global::System.Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		/// <summary>
		/// Missing inner or nested exceptions become empty strings, so both sections still print,
		/// just with empty bodies.
		/// </summary>
		public override string ToString()
		{
			string text;
			if (InnerException != null)
			{
				text = InnerException.ToString();
			}
			else
			{
				text = string.Empty;
			}
			string text2;
			if (NestedException != null)
			{
				text2 = NestedException.ToString();
			}
			else
			{
				text2 = string.Empty;
			}
			object[] args = new object[]
			{
				GetType(),
				Message ?? string.Empty,
				text ?? string.Empty,
				text2 ?? string.Empty
			};
			return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", args);
		}

		/// <summary>
		/// Adds the nested exception alongside the base data so that the serialization constructor
		/// above can restore it.
		/// </summary>
		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof(global::System.Exception));
		}
	}

	/// <summary>
	/// Built on Stack, so enumeration runs handlers in reverse order of registration, last added
	/// first.
	/// </summary>
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// Marks the following try as a constrained execution region, so its finally block is
			// prepared before the lock is taken.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// lockTaken lets the finally block release the lock only if Enter actually
				// acquired it.
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the handler ahead of time so it can be called inside a constrained
				// region during unload.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton, so it exists before any AddHandler call.
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One handler serves both events. The stack is enumerated, not emptied, so handlers
			// stay registered after a run.
			EventHandler value = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[PrePrepareMethod, SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				foreach (EventHandler eventHandler in this)
				{
					eventHandler(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		/// <summary>
		/// The single instance, created in the static constructor.
		/// </summary>
		internal static ModuleUninitializer _ModuleUninitializer;
	}

	/// <summary>
	/// Carries no message of its own; only the default and serialization constructors exist.
	/// </summary>
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : global::System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}

/*
 * Holds a single stack of EventHandler callbacks, created once by the static constructor, and runs
 * them when the application domain unloads or the process exits.
 */
namespace Microsoft.VisualC
{
	using System;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security;
	using System.Security.Permissions;
	using System.Threading;

	internal class ModuleUninitializer : Stack
	{
		/// <summary>
		/// Serializes registration against the shutdown pass.
		/// </summary>
		private static Object _lock;
		internal static ModuleUninitializer _ModuleUninitializer;

		[SecurityCritical]
		static ModuleUninitializer()
		{
			_lock = new Object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			AppDomain appDomain = AppDomain.CurrentDomain;
			appDomain.DomainUnload += handler;
			appDomain.ProcessExit += handler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(Object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(_lock, ref lockTaken);
				// A Stack enumerates newest first, so handlers run in reverse order of
				// registration; one that throws ends the pass, and the finally still releases the
				// lock.
				IEnumerator enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
					((EventHandler)enumerator.Current).Invoke(source, arguments);
			}
			finally
			{
				// Exit only when Enter actually took the lock.
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(_lock, ref lockTaken);
				// Prepared before it is pushed so the call at shutdown needs no further
				// preparation.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}
	}
}

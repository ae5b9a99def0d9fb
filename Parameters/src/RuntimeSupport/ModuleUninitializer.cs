/*
 * Keeps one process-wide stack of event handlers and runs them when the application domain unloads
 * or the process exits. Handlers are pushed under a shared static lock. Because a Stack enumerates
 * from the top, they run last-added first while the same lock is held.
 */
namespace RuntimeSupport
{
    using System;
	using System.Collections;    
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security;
	using System.Threading;
    
    internal class ModuleUninitializer : Stack
	{
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try 
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// Passing lockTaken by ref lets the finally block release the lock only if it was
				// really acquired.
				Monitor.Enter(@lock, ref lockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally 
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		static private object @lock;
		[SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new Object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One handler serves both events, and the stack is never cleared, so registered
			// handlers run once for each event that fires.
			EventHandler handler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[SecurityCritical, PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try 
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);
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
    }
}

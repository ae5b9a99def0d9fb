/*
 * Runs registered cleanup handlers when the application domain unloads or the process exits. The
 * static field creates the single instance, which subscribes one handler to both events.
 * AddHandler pushes delegates onto the underlying stack, and the unload handler walks that stack,
 * both under the same shared lock.
 */
using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Runtime.ConstrainedExecution;

namespace CrtImplementationDetails
{
      internal class ModuleUninitializer : Stack
      {
        static object @lock = new object();

        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [SecurityCritical]
        static ModuleUninitializer()
          {
          }

        [SecuritySafeCritical]
        private ModuleUninitializer() {
          EventHandler handler = new EventHandler(this.SingletonDomainUnload);
          AppDomain.CurrentDomain.DomainUnload += handler;
          AppDomain.CurrentDomain.ProcessExit += handler;
        }

    [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments) {
          Monitor.Enter(@lock);
          try
          {
            // Enumerating a Stack yields the most recently pushed handler first, so cleanup runs
            // in reverse order of registration.
            foreach(EventHandler handler in this)
              handler(source, arguments);
          }
          finally
          {
            Monitor.Exit(@lock);
          }
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
          {
            Monitor.Enter(@lock);
            try
            {
              // Each delegate is prepared in advance so it can run within a constrained execution
              // region during unload.
              RuntimeHelpers.PrepareDelegate(handler);
              this.Push(handler);
            }
            finally
            {
              Monitor.Exit(@lock);
            }
          }
      }
}

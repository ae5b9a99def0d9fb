using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Threading;

using System.Security;
using System.Security.Policy;


namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {

        /// <summary>
        /// Adding an <see cref="EventHandler"/> to the Stack of handlers to invoke on AppDomain unload/exit.
        /// </summary>
        /// <param name="handler"><see cref="EventHandler"/> to invoke.</param>
        [System.Security.SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
            }
            finally
            {
                bool __lockTaken = false;
                RuntimeHelpers.PrepareConstrainedRegions();
                try { Monitor.Enter(@lock, ref __lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
                }
                finally { if (__lockTaken) Monitor.Exit(@lock); }
            }
        }

        [System.Security.SecurityCritical]
        static ModuleUninitializer() { @lock = new Object(); _ModuleUninitializer = new ModuleUninitializer(); }

        private static Object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// Factory Constructor
        /// </summary>
        /// <remarks>Factory for Singleton Instantiation.</remarks>
        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer()
        {
            //call the handlers when our AppDomain unloads or the process exits.
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        /// <summary>
        /// Event handler for singleton's (AppDomain) Unload/Exit. Invokes the Stack of <see cref="EventHandler"/>.
        /// </summary>
        /// <param name="source"><see cref="Object"/> source of the event, singleton's AppDomain.</param>
        /// <param name="arguments">No event data.</param>
        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod()]
        private void SingletonDomainUnload(Object source, System.EventArgs arguments)
        {
            //this is almost guranteed not to execute multi-threaded but it doesn't hurt to be careful
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
            }
            finally
            {
                bool __lockTaken = false;
                RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                    Monitor.Enter(@lock, ref __lockTaken);

                    IEnumerator assemblyEnum = this.GetEnumerator();

                    using (assemblyEnum as IDisposable)
                    {

                        while (assemblyEnum.MoveNext())
                        {
                            ((System.EventHandler)(assemblyEnum.Current)).Invoke(source, arguments);
                        }
                    }
                }
                finally { if (__lockTaken) Monitor.Exit(@lock); }
            }
        }
    }
    /// <summary>
    /// Custom exception for OpenMP issue with multiple AppDomains required for a given assembly (no nested AppDomains).
    /// </summary>
    [Serializable()]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        /// <summary>
        /// Factory Constructor
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
        /// <summary>
        /// Factory Constructor
        /// </summary>
        public OpenMPWithMultipleAppdomainsException() { }
    }
}

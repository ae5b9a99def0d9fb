using System;
using System.Threading;
using System.Security;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace ModuleSupport
{
	#region ModuleUninitializer
	//This class is singleton in the sense that there is one for each AppDomain.
	//It acts like a list of delegates that are automatically ran when the AppDomain is closed.
	//This design insures that the list is run at the end of the domain.
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		[SecurityCritical]static ModuleUninitializer()
		{
			//Singleton pattern
			@lock = new Object();
			_ModuleUninitializer=new ModuleUninitializer();
		}

		
		[SecuritySafeCritical]internal void AddHandler(EventHandler handler)
		{
			bool LockTaken=false;
		    RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref LockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if(LockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
		
		internal static readonly ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical()]private ModuleUninitializer()
		{
			EventHandler singletonDomainUnloadDelegate=new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload+=singletonDomainUnloadDelegate;
			AppDomain.CurrentDomain.ProcessExit+=singletonDomainUnloadDelegate;
		}

		[PrePrepareMethod()][SecurityCritical()]void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool LockTaken=false;
		    RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref LockTaken);
				foreach(EventHandler item in this)
				{
					item(source, arguments);
				}
			}
			finally
			{
				if(LockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
	#endregion ModuleUninitializer	

	#region OpenMPWithMultipleAppdomainsException
	/// <summary>
	///  The exception that is thrown when a the native dll was loaded from a different thread than the one it is initialized on.
	/// </summary>
	[Serializable()]
	internal class OpenMPWithMultipleAppdomainsException : Exception
	{
		protected OpenMPWithMultipleAppdomainsException(
		   System.Runtime.Serialization.SerializationInfo info,
		   System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{

		}
	}
	#endregion OpenMPWithMultipleAppdomainsException

}

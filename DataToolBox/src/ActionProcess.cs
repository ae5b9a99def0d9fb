using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Timers;
using System.IO;
using System.Runtime.Remoting;
using Parameters;
using ToolInterfaces;
using LogManager;

namespace DataToolBox
{
	/// <summary>
	/// Summary description for Process.
	/// </summary>
	public class ActionProcess: IProcessContext
	{
		// Static part
		public delegate void EndOfThreadHandler();
		// Events
		public static event ProcessQueueEventHandler OnProcessAdded = null;
		public static event ProcessQueueEventHandler OnProcessRemoved = null;
		public static event ProcessQueueEventHandler OnProcessStatusChanged = null;
		public static event ProcessQueueEventHandler OnProcessProgressChanged = null;
		// Delegates type definition
		public delegate void ProcessQueueEventHandler (ActionProcess a);
		
		private static int NumberOfActionsInProcess = 0;
		public static int ProcessNumber = 0;
		public static ArrayList Processes = new ArrayList();
		public static ArrayList RunningPeriodicTriggers = new ArrayList();
		// End Static part
		
		#region Private attributes
		private Thread Worker = null;
		private ITool ToolAtWork = null;
		private int TotalTicks = 0;
		private System.Timers.Timer TicTac = null;
		private TransactionManager myTransactions = null;
		private Hashtable myParameters=null;
		private Hashtable myConfigSet=null;
		private IWorkspace myWorkspace = null;
		private bool CompleteSilence = false;
		#endregion Private attributes

		#region Public attributes
		public Action ActionToProcess;
		public IDataManager myManager = null;
		public LogbookWriter LogWriter = null;
		public ArrayList Steps;
		public ExecutionStatus Status;
		public int GlobalProgress = 0;
		public TimeSpan RemainingTime = new TimeSpan(0);
		public DateTime StartTime = new DateTime(0);
		public DateTime EndTime = new DateTime(0);
		public IParameter[] WizardParameters = null;
		public ActionProcess PreviousProcess = null;
		public ArrayList NextProcesses = null;
		public System.Windows.Forms.Form myForm = null;
		#endregion Public attributes

		#region Public Properties
		public virtual Hashtable Parameters
		{
			get {return myParameters;}
			set {myParameters = value;}
		}
		private DataPacket dataInstance = null;
		public virtual DataPacket DataContext
		{
			get {return dataInstance;}
			set {dataInstance = value;}
		}
		public virtual ILogbookWriter Log
		{
			get { return LogWriter; }
			set {}
		}
		public virtual string ActionToPerform
		{
			get { return this.ActionToProcess.Name;}
			set {}
		}
		public virtual string ProcessTitle
		{
			get {
				string FileList="";
				if ((DataContext != null)&& (DataContext.Items.Count>0))
				{
					foreach (XmlNode myItem in DataContext.Items)
					{
						string v;
						if (myItem.Attributes["NAME"]!=null && !String.IsNullOrEmpty(myItem.Attributes["NAME"].Value))
							v=myItem.Attributes["NAME"].Value;
						else
							v=myItem.Attributes["ID"].Value;
						
						if (FileList=="")
							FileList= v;
						else
							FileList+= ","+v;
					}
					return string.Format("{0} \"{1}\"",ActionToProcess.Description,FileList);
				}
				else
					return this.ActionToProcess.Description;
			}
			set {}
		}
		public virtual IWorkspace App
		{
			get { return myWorkspace;}
		}
		public DataPacket OriginalDataContext
		{
			get
			{
				if (myTransactions != null) return myTransactions.OriginalData; else return null;
			}
		}
		public TransactionInfo[] Transactions
		{
			get 
			{
				if (myTransactions != null)
				{
					return (TransactionInfo[])this.myTransactions.TransactionsInfoList.ToArray(typeof(TransactionInfo));
				}
				else
					return null;
			}
		}
		private IProcessContext.EventHandler beforeCancelHandler = null;
		public virtual IProcessContext.EventHandler BeforeCancel
		{
			get {return beforeCancelHandler;}
			set {beforeCancelHandler = value;}
		}
		private IProcessContext.EventHandler onSuspendHandler = null;
		public virtual IProcessContext.EventHandler OnSuspend
		{
			get {return onSuspendHandler;}
			set {onSuspendHandler = value;}
		}
		private IProcessContext.EventHandler onResumeHandler = null;
		public virtual IProcessContext.EventHandler OnResume
		{
			get {return onResumeHandler;}
			set {onResumeHandler = value;}
		}
		#endregion Public Properties
		
		#region Constructors
		public ActionProcess (Action Act, IWorkspace wrkspc, bool silent)
		{
			// Here we increment ActionProcess number for Logging purposes
			ProcessNumber +=1;
			this.ActionToProcess = Act;
			this.ToolAtWork = Act.Owner.CreateInstance();
			Steps = new ArrayList();
			GlobalProgress = 0;
			this.Status = ExecutionStatus.Ready;
			this.Parameters = null;
			this.DataContext = null;
			this.NextProcesses =new ArrayList();
			this.PreviousProcess = null;
			this.myManager = wrkspc.DatabaseManager;
			myWorkspace = wrkspc;
			CompleteSilence = silent;

			// Logbook creation for tool execution logging
			this.LogWriter = new LogbookWriter();
			if (wrkspc.IsInCommandLineMode){
				LogWriter.OutputToConsole = true;
				LogWriter.SetQuietMode(true);
			}
			LogWriter.ActionName = Act.Name + "_" + ProcessNumber;
			LogWriter.Author = Act.Owner.Name;
            
            // Logical timer creation for managing the countdown, overtime display and UI refreshing
            TicTac = new System.Timers.Timer();
			TicTac.Elapsed += new System.Timers.ElapsedEventHandler(this.TicTacEvent);
			TicTac.Interval = 1000;	// In milliseconds : action ticks every seconds

			// Recovering the last user config stored for this particular Tool
			Hashtable ProfileForTools= wrkspc.UserProfileForTools;
			if ( (ProfileForTools != null) && (ProfileForTools.ContainsKey(Act.Owner.Name)))
				myConfigSet=(Hashtable) ProfileForTools[Act.Owner.Name];
				
			if (!silent)
				Processes.Add(this);
		}
		#endregion Constructors


		#region Public methods
		/// <summary>
		/// This method calls the WizardWindow 
		/// and uses the inputed set of parameters to fill-in the different forms.
		/// The result is stored in a parameters templates where value of each parameter is the default value of the wizard.
		/// </summary>
		/// <param name="Parameters"></param>
		public virtual System.Windows.Forms.DialogResult RunWizard(string Title, IParameter[] Parameters)
		{
			System.Windows.Forms.DialogResult res = myWorkspace.RunActionWizard(Title, new ArrayList(Parameters));
		
			WizardParameters = new IParameter[Parameters.Length];
			for (int i=0; i< Parameters.Length; i++)
				WizardParameters[i] = (IParameter) ((ICloneable)Parameters[i]).Clone();
			
			return res;
		}
		
		/// <summary>
		/// This method adds a queue an array of steps to be performed in order to complete the action execution.
		/// </summary>
		/// <param name="StepNames"></param>
		public virtual void AddSteps(string[] StepNames)
		{
			for (int i=0; i < StepNames.Length; i++)
			{
				Step NewStep = new Step();
				NewStep.Name = StepNames[i];
				this.TotalTicks += NewStep.TotalTicks;
				this.Steps.Add(NewStep);
			}
			if (!myWorkspace.IsInCommandLineMode)
				if (OnProcessStatusChanged != null)
					OnProcessStatusChanged(this);
		}
		
		/// <summary>
		/// This method adds one queue a step to be performed in order to complete the action execution.
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="TotalTicks"></param>
		public virtual void AddStep(string Name, int TotalTicks)
		{
			Step NewStep = new Step();
			NewStep.Name = Name;
			NewStep.TotalTicks = TotalTicks;
			this.TotalTicks += TotalTicks;
			this.Steps.Add(NewStep);
			if (!myWorkspace.IsInCommandLineMode)
				if (OnProcessStatusChanged != null)
					OnProcessStatusChanged(this);
		}
		
		/// <summary>
		/// This method sets the executes the specified step.
		/// </summary>
		/// <param name="StepNumber"></param>
		public virtual void StartStep(int StepNumber)
		{
			if ((StepNumber >= 1) && (StepNumber <= this.Steps.Count))
			{
				Step CurrentStep = (Step)this.Steps[StepNumber-1];
				if (CurrentStep.Status != ExecutionStatus.Running)
				{
					CurrentStep.Ticks = Math.Min(1, CurrentStep.TotalTicks);
					CurrentStep.Status = ExecutionStatus.Running;
					CurrentStep.StartTime = DateTime.Now;
					if (!CompleteSilence)
						Log.WriteInfo("Starting step "+CurrentStep.Name+"...");
					UpdateMainProgress();
					if (!myWorkspace.IsInCommandLineMode)
						if (OnProcessStatusChanged != null)
							OnProcessStatusChanged(this);
				}
			}
		}
		
		/// <summary>
		/// This method sets the progression of the the specified step (set in ticks and not in percentage).
		/// </summary>
		/// <param name="StepNumber"></param>
		/// <param name="Ticks"></param>
		public virtual void SetStepProgress(int StepNumber, int Ticks)
		{
			if ((StepNumber >= 1) && (StepNumber <= this.Steps.Count))
			{
				Step CurrentStep = (Step)this.Steps[StepNumber-1];
				if (CurrentStep.Status == ExecutionStatus.Running)
				{
					if (Ticks < 0) 
						CurrentStep.Ticks = 0;
					else
					{
						int StepTotalTicks=CurrentStep.TotalTicks;
						if (Ticks > StepTotalTicks)
							CurrentStep.Ticks = StepTotalTicks;
						else
							CurrentStep.Ticks = Ticks;
					}
					UpdateMainProgress();
					if (OnProcessProgressChanged != null)
						OnProcessProgressChanged(this);
				}
			}
		}
		
		/// <summary>
		/// This method marks as completed the specified step.
		/// </summary>
		/// <param name="StepNumber"></param>
		public virtual void CompleteStep(int StepNumber)
		{
			if ((StepNumber >= 1) && (StepNumber <= this.Steps.Count))
			{
				Step CurrentStep = (Step)this.Steps[StepNumber-1];
				if (CurrentStep.Status == ExecutionStatus.Running)
				{
					CurrentStep.Ticks =  CurrentStep.TotalTicks;
					CurrentStep.Status = ExecutionStatus.Completed;
					CurrentStep.EndTime = DateTime.Now;
					if (!CompleteSilence)
						Log.WriteInfo("Step "+CurrentStep.Name+" is completed");
					UpdateMainProgress();
					if (!myWorkspace.IsInCommandLineMode)
						if (OnProcessStatusChanged != null)
							OnProcessStatusChanged(this);
				}
			}
		}
		
		/// <summary>
		/// This method renders a step complete and start a new one.
		/// </summary>
		/// <param name="StepNumber"></param>
		/// <param name="NextStep"></param>
		public virtual void CompleteStep(int StepNumber, int NextStep)
		{
			CompleteStep(StepNumber);
			StartStep(NextStep);
		}
		
		/// <summary>
		/// This method marks as cancelled the specified step.
		/// </summary>
		/// <param name="StepNumber"></param>
		public virtual void CancelStep(int StepNumber)
		{
			if ((StepNumber >= 1) && (StepNumber <= this.Steps.Count))
			{
				Step CurrentStep = (Step)this.Steps[StepNumber-1];
				if (CurrentStep.Status == ExecutionStatus.Running)
				{
					CurrentStep.Ticks =  CurrentStep.TotalTicks;
					CurrentStep.Status = ExecutionStatus.Cancelled;
					CurrentStep.EndTime = DateTime.Now;
					if (!CompleteSilence)
						Log.WriteWarning("Step "+CurrentStep.Name+" is cancelled");
					UpdateMainProgress();
					if (!myWorkspace.IsInCommandLineMode)
						if (OnProcessStatusChanged != null)
							OnProcessStatusChanged(this);
				}
			}
		}
		
		/// <summary>
		/// This method cancel a step and launch a new one in the same time
		/// </summary>
		/// <param name="StepNumber"></param>
		/// <param name="NextStep"></param>
		public virtual void CancelStep(int StepNumber, int NextStep)
		{
			CancelStep(StepNumber);
			StartStep(NextStep);
		}

		/// <summary>
		/// This method increases the main progress indicator.
		/// </summary>
		public virtual void HeartBeat()
		{
			// this update the total progress bar by uttering small ticks.
			GlobalProgress = (GlobalProgress%100) +1;
			RemainingTime = DateTime.Now.Subtract(StartTime);
			if (OnProcessProgressChanged != null)
				OnProcessProgressChanged(this);
		}
		
		public virtual string GetTemporaryPath()
		{
			string strPath = System.IO.Path.GetTempPath()+"\\"+LogWriter.ActionName;
			if (!Directory.Exists(strPath))
				Directory.CreateDirectory(strPath);
			return strPath;
		}
		
		public virtual void ActivateTransactions(DataPacket dp)
		{
			if (myTransactions != null)
				myTransactions.BindToItems(dp);
		}
		
		/// <summary>
		/// This method takes all transactions stored and apply them to real data.
		/// </summary>
		public virtual void CommitTransactions()
		{
			if (!ActionToProcess.ReadOnly)
			{
				if (myTransactions != null)
				{
					this.AddStep("Commit data transactions", (int)myTransactions.NumberOfTransactions);
					if (!CompleteSilence)
						Log.WriteInfo(String.Format("{0} transaction(s) to commit",this.myTransactions.NumberOfTransactions));
					
					this.StartStep(this.Steps.Count);
					
					this.myTransactions.Commit();
					
					myWorkspace.RefreshAll();
					this.CompleteStep(Steps.Count);
				}
			}
		}
		
		/// <summary>
		/// This method update the new values for parameters used by the action but stored by the user for further uses.
		/// </summary>
		/// <param name="Parameters"></param>
		public virtual void GetUserConfig(IParameter[] Parameters)
		{
			if (myConfigSet != null)
				ParametersManager.RestoreParameterValue(Parameters,myConfigSet);
		}
		
		/// <summary>
		/// This method store in the profile of the user the value of parameters of the current action. These values will be used for automatic wizard filling next time the action is run again.
		/// </summary>
		/// <param name="Parameters"></param>
		public virtual void SetUserConfig(IParameter[] Parameters)
		{
			if (myConfigSet == null)
			{
				myConfigSet = new Hashtable();
				this.myWorkspace.UserProfileForTools[ActionToProcess.Owner.Name]=myConfigSet;
			}
			ParametersManager.BackupParameterValue(Parameters,myConfigSet);
		}
		#endregion Public methods

		#region Private methods
		private void Action_DoWork()
		{
			if (ToolAtWork != null)
			{
				ExecutionResult OpResult=ExecutionResult.Failed;
				try
				{
					Status=ExecutionStatus.Running;
					if (!myWorkspace.IsInCommandLineMode)
						if (OnProcessStatusChanged != null)
						OnProcessStatusChanged(this);
					OpResult = ToolAtWork.PerformAction(this);
				}
				catch (ThreadAbortException){Thread.ResetAbort(); OpResult = ExecutionResult.Cancelled;}
				catch (Exception e){Log.WriteError("ZENROVEX has catched the following exception produced by the tool : "+e.Message,null, $"Source={e.Source}\r\nStack={e.StackTrace}");}
				
			
				if (OpResult == ExecutionResult.Successfull)
				{
					this.CommitTransactions();
					Complete(ExecutionStatus.Completed);
				}
				else
				{
					if (OpResult == ExecutionResult.Cancelled)
						Complete(ExecutionStatus.Cancelled);
					else
						Complete(ExecutionStatus.Failed);
				}
				GeneralManager gm = (GeneralManager) myManager;
				if (gm != null) gm.EndUserOperation();
				RunNextProcesses();
			}
		}
		
		private void Action_DoTriggerWork()
		{
			if (ToolAtWork != null)
			{
				ExecutionResult OpResult=ExecutionResult.Failed;
				try
				{
					Status=ExecutionStatus.Running;
					OpResult = ToolAtWork.PerformAction(this);
				}
				catch (ThreadAbortException){Thread.ResetAbort(); OpResult = ExecutionResult.Cancelled;}
				catch (Exception e){Log.WriteError("ZENROVEX has catched the following exception produced by the tool : "+e.Message,null, $"Source={e.Source}\r\nStack={e.StackTrace}");}
				
				if (OpResult == ExecutionResult.Successfull)
				{
					DataManager.CommittingTrigger = true;
					this.CommitTransactions();
					DataManager.CommittingTrigger = false;
					Complete(ExecutionStatus.Completed);
				}
				else
				{
					if (OpResult == ExecutionResult.Cancelled)
						Complete(ExecutionStatus.Cancelled);
					else
						Complete(ExecutionStatus.Failed);
				}
				RunningPeriodicTriggers.Remove(this);
			}
		}
		
		private void UpdateMainProgress()
		{
			// this update the total progress bar according to step progression.
			int NumberOfTicksDone = 0;
			foreach (Step MyStep in this.Steps)
				NumberOfTicksDone += MyStep.Ticks;
			int NumberOfTicksPossible = TotalTicks;
			
			if (NumberOfTicksPossible >0)
			{
				// define global progress
				GlobalProgress = (int)(Math.Round((double)(NumberOfTicksDone * 100 / NumberOfTicksPossible)));
				// compute remaining time
				TimeSpan time_offset = DateTime.Now.Subtract(StartTime);
				if (NumberOfTicksDone > 0)
				{
					double remaining_seconds = time_offset.TotalSeconds * (TotalTicks - NumberOfTicksDone) /NumberOfTicksDone;
					RemainingTime = TimeSpan.FromSeconds(remaining_seconds);
				}
			}
		}
		
		private void CheckSteps()
		{
			foreach (Step MyStep in this.Steps)
			{
				if (MyStep.Status == ExecutionStatus.Ready)
				{
					if (!CompleteSilence)
						Log.WriteWarning(String.Format("Step {0} has not run",MyStep.Name));
					MyStep.Status = ExecutionStatus.NotRun;
					MyStep.EndTime=MyStep.StartTime;
				}
				switch (MyStep.Status)
				{
					case ExecutionStatus.Paused :
					case ExecutionStatus.Running :
						if (!CompleteSilence)
							Log.WriteWarning(String.Format("Step {0} was still running when action ended.", MyStep.Name));
						MyStep.EndTime = DateTime.Now;
						MyStep.Status = ExecutionStatus.Cancelled;
						break;
				}
			}
		}
		
		private void ResetAllSteps()
		{
			foreach (Step MyStep in this.Steps)
			{
				MyStep.Ticks=0;
				MyStep.Status = ExecutionStatus.Ready;
				MyStep.StartTime = new DateTime(0);
			}
		}

		private void Complete (ExecutionStatus status)
		{
			this.EndTime = DateTime.Now;
			TicTac.Stop();
			this.Status = status;
			this.GlobalProgress = 100;
			this.CheckSteps();
			NumberOfActionsInProcess--;
			if (!CompleteSilence)
			{
				Log.WriteInfo(String.Format("Action execution is terminated. Status is {0}.",StatusLabel(status)));
				this.UpdateMainProgress();
				if (!myWorkspace.IsInCommandLineMode)
					if (OnProcessStatusChanged != null)
						OnProcessStatusChanged(this);
			}
		}

		private void TicTacEvent(Object obj, System.Timers.ElapsedEventArgs e)
		{
			if (ActionToProcess.IsPermanent)
				HeartBeat();
			else
				UpdateMainProgress();
		}

		private void TransactionErrorHandler (TransactionErrorArgs e)
		{
			Log.WriteError(e.Text);
		}
		
		private static bool CheckCompatibility(ActionProcess p1, ActionProcess p2)
		{
			bool compat = true;
			if (p1 == p2) return true;
			if ( (p1.DataContext == p2.DataContext) && (!p1.ActionToProcess.ReadOnly) && (!p2.ActionToProcess.ReadOnly) ) return false;
			
			Action MyAct1 = p1.ActionToProcess;
			Action MyAct2 = p2.ActionToProcess;
			if (MyAct1 == MyAct2)
			{
				if (!MyAct1.IsReentrant) compat = false;
			}
			else
			{
				if (MyAct1.GlobalIncompatibilities.Contains(MyAct2.Name)) compat = false;
				if (p2.ActionToProcess.GlobalIncompatibilities.Contains(p1.ActionToProcess.Name)) compat = false;
				if ( (compat) && (p1.DataContext == p2.DataContext) )
				{
					if (p1.ActionToProcess.LocalIncompatibilities.Contains(p2.ActionToProcess.Name)) compat = false;
					if (p2.ActionToProcess.LocalIncompatibilities.Contains(p1.ActionToProcess.Name)) compat = false;
				}
			}
			return compat;
		}

		private void RunNextProcesses()
		{
			if (NextProcesses.Count > 0)
			{
				foreach (ActionProcess NetxtP in NextProcesses)
				{
					if (NetxtP.Status == ExecutionStatus.Waiting)
						NetxtP.Run();
				}
			}
		}

		private void CommitProgressHandler(int nbCommited)
		{
			this.SetStepProgress(this.Steps.Count, nbCommited);
		}
		#endregion Private methods

		#region Public actions on process
		/// <summary>
		/// This method starts execution of the process
		/// </summary>
		public void Run()
		{
			// Starts the worker process
			Worker = new Thread(new ThreadStart(this.Action_DoWork));
			
			TicTac.Start();
			this.Status= ExecutionStatus.Ready;
			this.GlobalProgress = 0;
			NumberOfActionsInProcess++;
		
			// Creates the transaction manager if there is any data context
			if (DataContext != null)
			{
				myTransactions = new TransactionManager(myManager as IDataManager);
				myTransactions.IsAccessGranted += new TransactionManager.AccessRightsHandler(this.myWorkspace.IsAccessGranted);
				// Sets the original data related to the transaction pool
				myTransactions.OriginalData = (DataPacket) DataContext.Clone();
				// Sets the error management of the transaction pool
				myTransactions.ErrorOccured += new TransactionManager.ErrorHandler(this.TransactionErrorHandler);
				myTransactions.CommitedOneTransaction+= new TransactionManager.CommitProgressHandler(this.CommitProgressHandler);
				// Binds the DataPacket with this, ensure data missused will not be forgotten
				myTransactions.BindToItems(DataContext);
				// Allow all sorts of transactions
				// This allow url dependant directory transaction when the tool is closed in interactive mode
				myTransactions.AuthorizedTransactions = TransactionTypes.All;
			}

			// Reset expected steps and their status
			ResetAllSteps();
			
			if (ActionToProcess.ShowProgressWindow)
				// Display the progress window in the main thread
				myForm.Invoke(new ProcessDetail.FocusHandler (((ProcessDetail)myForm).ShowDetails));
				
			GeneralManager gm = (GeneralManager) myManager;
			if (gm != null) gm.StartUserOperation("Perform " + ProcessTitle);
			
			Log.WriteInfo("Action is started");
			this.StartTime = DateTime.Now;
			if (ActionToProcess.CanRunBackground)
			// Launches the process execution in a separate thread
			{
				Worker.Start();
			}
			else
			// Launches the process execution in the main (UI) thread
			{
				this.Status= ExecutionStatus.Running;
				if (!myWorkspace.IsInCommandLineMode)
					if (OnProcessStatusChanged != null)
						OnProcessStatusChanged(this);
				ExecutionResult OpResult = ExecutionResult.Failed;
				try {OpResult = ToolAtWork.PerformAction(this);}
				catch (Exception e){Log.WriteError("ZENROVEX has catched the following exception produced by the tool : "+e.Message,null, $"Source={e.Source}\r\nStack={e.StackTrace}");}
				if (OpResult == ExecutionResult.Successfull)
				{
					this.CommitTransactions();
					Complete(ExecutionStatus.Completed);
				}
				else
				{
					if (OpResult == ExecutionResult.Cancelled)
						Complete(ExecutionStatus.Cancelled);
					else
						Complete(ExecutionStatus.Failed);
				}
				if (gm != null) gm.EndUserOperation();
				RunNextProcesses();
			}

		}

		/// <summary>
		/// This method starts execution of the process triggered by a timer
		/// </summary>
		public void RunByTrigger()
		{
			// Starts the worker process
			Worker = new Thread(new ThreadStart(this.Action_DoTriggerWork));
			
			this.Status= ExecutionStatus.Ready;
			NumberOfActionsInProcess++;
			RunningPeriodicTriggers.Add(this);
			// Creates the transaction manager if there is any data context
			if (DataContext != null)
			{
				myTransactions = new TransactionManager(myManager as IDataManager);
				myTransactions.IsAccessGranted += new TransactionManager.AccessRightsHandler(this.myWorkspace.IsAccessGranted);
				// Sets the original data related to the transaction pool
				myTransactions.OriginalData = (DataPacket) DataContext.Clone();
				// Sets the error management of the transaction pool
				myTransactions.ErrorOccured += new TransactionManager.ErrorHandler(this.TransactionErrorHandler);
				myTransactions.CommitedOneTransaction+= new TransactionManager.CommitProgressHandler(this.CommitProgressHandler);
				// Binds the DataPacket with this, ensure data missused will not be forgotten
				myTransactions.BindToItems(DataContext);
				// Allow all sorts of transactions
				// This allow url dependant directory transaction when the tool is closed in interactive mode
				myTransactions.AuthorizedTransactions = TransactionTypes.All;
			}

			if (!CompleteSilence)
				Log.WriteInfo("Starting Trigger "+ActionToProcess.Name);
			this.StartTime = DateTime.Now;
			
			Worker.Start();
		}

		/// <summary>
		/// This method stops execution of the process
		/// </summary>
		public void Stop()
		{
			if (BeforeCancel != null)
			{
				if (!CompleteSilence)
					Log.WriteInfo("Cancel signal sent to action");
				BeforeCancel();
			}

			// use Abort method to stop worker thread
			this.TicTac.Stop();
			this.EndTime = DateTime.Now;
			if (ActionToProcess.IsPermanent)
			{
				this.Status = ExecutionStatus.Completed;
				if (!CompleteSilence)
					Log.WriteWarning("Action stopped");
			}
			else
			{
				Worker.Abort();
				this.Status = ExecutionStatus.Cancelled;
				if (!CompleteSilence)
					Log.WriteWarning("Action cancelled");
				this.CheckSteps();
				this.UpdateMainProgress();
			}
			if (this.myTransactions != null && this.myTransactions.NumberOfTransactions > 0)
			{
				System.Windows.Forms.DialogResult result = LogWriter.Confirm ("This action has performed data transactions before being cancelled. Do you want to commit them to your database ?\nIf you reply 'cancel' all data transactions will be lost.");
				if (result == System.Windows.Forms.DialogResult.OK) this.CommitTransactions();
			}
			if (!myWorkspace.IsInCommandLineMode)
				if (OnProcessStatusChanged != null)
					OnProcessStatusChanged(this);
		}
		
		/// <summary>
		/// This method resume execution of the paused process
		/// </summary>
		public void Resume()
		{
			if (this.Status == ExecutionStatus.Paused)
			{
				if (OnResume != null)
				{
					Log.WriteInfo("Resume signal sent to action");
					OnResume();
				}

				this.TicTac.Start();
				Log.WriteInfo("Action resumed");
				this.Status = ExecutionStatus.Running;
				UpdateMainProgress();
				if (!myWorkspace.IsInCommandLineMode)
					if (OnProcessStatusChanged != null)
						OnProcessStatusChanged(this);
			}
		}
		
		/// <summary>
		/// This method pauses the running process
		/// </summary>
		public void Pause()
		{
			if (this.Status == ExecutionStatus.Running)
			{
				if (this.OnSuspend != null) 
				{
					Log.WriteInfo("Suspend signal sent to action");
					this.OnSuspend();
				}
				this.TicTac.Stop();
				Log.WriteInfo("Action suspended");
				this.Status = ExecutionStatus.Paused;
				UpdateMainProgress();
				if (!myWorkspace.IsInCommandLineMode)
					if (OnProcessStatusChanged != null)
						OnProcessStatusChanged(this);
			}
		}

		/// <summary>
		/// This method restart the execution of the process
		/// </summary>
		public void Restart()
		{
			switch (this.Status)
			{
				case 	ExecutionStatus.Running :
				case 	ExecutionStatus.Paused:
					this.Stop();
					break;
			}
			this.Run();
		}
		#endregion Public actions on process

		#region Static methods public interface
		/// <summary>
		/// This method converts an execution state value to a readable string
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string StatusLabel (ExecutionStatus s)
		{
			string result = "";
			switch (s)
			{
				case ExecutionStatus.Ready :
					result = "Ready";
					break;

				case ExecutionStatus.Waiting :
					result = "Waiting";
					break;

				case ExecutionStatus.Paused :
					result = "Paused";
					break;
					
				case ExecutionStatus.Running :
					result = "Running";
					break;
					
				case ExecutionStatus.Completed :
					result = "Completed";
					break;
					
				case ExecutionStatus.Failed :
					result = "Failed";
					break;
				
				case ExecutionStatus.Cancelled :
					result = "Cancelled";
					break;
				
				case ExecutionStatus.NotRun :
					result = "Not run";
					break;
			}
			return result;
		}
	
		/// <summary>
		/// This method insert a fully configured process in the execution queue
		/// </summary>
		/// <param name="prcs"></param>
		public static void ScheduleProcess (ActionProcess prcs)
		{
			int i;
			ActionProcess aProcess;
			bool scheduled=false;
			Exception except = null;
			
			prcs.Log.WriteInfo("Initializing the action");
			prcs.Steps.Clear();
			prcs.TotalTicks = 0;
			// Creates the progress window
			ProcessDetail ActionWindow = new ProcessDetail(prcs);
			prcs.myForm = ActionWindow;
			ActionWindow.Show();
			prcs.myForm.Visible = false;
			InitResult InitToolResult;
			try
			{
				InitToolResult = prcs.ToolAtWork.InitializeAction(prcs);
			}
			catch (Exception e)
			{
				except = e;
				prcs.Log.ShowError("ZENROVEX has catched the following exception produced by the tool : "+except.Message,null, $"Source={except.Source}\r\nStack={except.StackTrace}");
				InitToolResult = InitResult.Abort;
			}

			switch (InitToolResult)
			{
				case InitResult.Abort :
					prcs.Log.WriteInfo("Action is aborted");
					prcs.Status = ExecutionStatus.Failed;
					break;
					
				case InitResult.Stop :
					prcs.Log.WriteInfo("Action is terminated");
					prcs.Status = ExecutionStatus.Cancelled;
					break;
					
				case InitResult.Schedule :
					aProcess = (ActionProcess) prcs.ToolAtWork.RunAfter;
					if (aProcess != null)
					{
						aProcess.NextProcesses.Add(prcs);
						prcs.PreviousProcess = aProcess;
						prcs.Status = ExecutionStatus.Waiting;
						prcs.Log.WriteInfo("Tool required the action to be schedule after \"" + aProcess.ActionToProcess.Name + "\"");
						if (OnProcessAdded != null)
							OnProcessAdded(prcs);
					}
					break;
					
				default :
					i = ActionProcess.Processes.Count - 1;
					if (i >= 0)
					{
						while (!scheduled)
						{
							aProcess = (ActionProcess) ActionProcess.Processes[i];
							switch (aProcess.Status)
							{
								case ExecutionStatus.Ready :
								case ExecutionStatus.Waiting :
								case ExecutionStatus.Paused :
								case ExecutionStatus.Running :
									if (!CheckCompatibility(prcs, aProcess))
									{
										aProcess.NextProcesses.Add(prcs);
										prcs.PreviousProcess = aProcess;
										prcs.Status = ExecutionStatus.Waiting;
										scheduled = true;
									}
									break;
							}
							i-=1;
							if (i<0) break;
						}
					}
					if (OnProcessAdded != null)
						OnProcessAdded(prcs);
					prcs.Log.WriteInfo("Action is ready to run.");
					if (!scheduled) prcs.Run();
					break;
			}
		}
	
		/// <summary>
		/// This method insert a fully configured process in the execution queue but schedule is to be run by time triggerring
		/// </summary>
		/// <param name="prcs"></param>
		public static void SchedulePeriodicTrigger (ActionProcess prcs)
		{
			int i;
			
			prcs.Steps.Clear();
			prcs.TotalTicks = 0;
			i = ActionProcess.RunningPeriodicTriggers.Count - 1;
			// Here we test compatibility with currently running triggers
			// if a trigger already run on the same datapacket or with the same tool 
			// this trigger will not be encompassed.
			if (i >= 0)
			{
				do
				{
				ActionProcess aProcess = (ActionProcess) ActionProcess.RunningPeriodicTriggers[i];
				if (!CheckCompatibility(prcs, aProcess))
					return;
					
				i-=1;
				}while (i >=0);
			}
			// and if it is the case, run the action
			prcs.RunByTrigger();
		}
	
		/// <summary>
		/// This method remove a process from the execution queue.
		/// If this process is the only one in the queue for the moment, the process is cancelled
		/// Next processes (if any) are detach from queue. Their status are not changed till we do not read them.
		/// </summary>
		/// <param name="prcs"></param>
		public static void RemoveFromQueue (ActionProcess prcs)
		{
			if (prcs != null)
			{
				ActionProcess aProcess;
				aProcess = prcs.PreviousProcess;
				if (aProcess!= null)
				{
					aProcess.NextProcesses.Remove(prcs);
					ArrayList processList = prcs.NextProcesses;
					if (processList != null)
					{
						prcs.PreviousProcess.NextProcesses.AddRange(processList);
						foreach(ActionProcess newPrcs in prcs.NextProcesses)
							newPrcs.PreviousProcess = prcs.PreviousProcess;
					}
				}
				if (OnProcessRemoved != null)
					OnProcessRemoved(prcs);
				prcs.Log.WriteInfo("Action has been removed from queue.");
				ActionProcess.Processes.Remove(prcs);
				if (prcs is IDisposable)	((IDisposable)prcs).Dispose();
			}
		}
		#endregion Static methods
	}
}

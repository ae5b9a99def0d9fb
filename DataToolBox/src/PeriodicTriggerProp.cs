using System;
using System.Collections;

namespace DataToolBox
{
    /// <summary>
    /// Defines a trigger that launches a periodic timed action.
    /// </summary>
    class PeriodicTriggerProp
    {
        /// <summary>
        /// The unique name of this trigger, used for accessing it outside of the data manager instance.
        /// </summary>
        public string TriggerName;
        /// <summary>
        /// Action to be applied, use direct path, or include path operators for relative path.
        /// Action can also be XML code including {0} and {1} for the action and the node.
        /// </summary>
        public string Action;
        /// <summary>
        /// Will perform action if current date >= LastRun+Period
        /// </summary>
        public TimeSpan Period;
        /// <summary>
        /// Records the last time the action was performed
        /// </summary>
        public DateTime LastRun;
        /// <summary>
        /// The data manager that owns this trigger.
        /// </summary>
        public DataManager Owner;
        /// <summary>
        /// List of nodes to apply the calculation to.
        /// </summary>
        public ArrayList ContextRoot;
    }
}

using System.Xml;

namespace DataToolBox
{
    /// <summary>
    /// Stores a set of transactions related to a single user-action that triggered the modification.
    /// </summary>
    public class UserOperation
    {
        /// <summary>
        /// A string describing the user-action
        /// </summary>
        public string Name
        {
            get { return myName; }
        }
        private XmlNodeChangedEventArgs[] Transactions;
        /// <summary>
        /// The node that followed each node when its transaction was recorded (before a removal), so that undo puts a removed node back in its place
        /// </summary>
        private XmlNode[] NextSiblings;
        string myName;
        /// <summary>
        /// Returns the number of actions that went into creating this transaction.
        /// </summary>
        public int NumberOfTransactions
        {
            get { if (Transactions == null) return 0; return Transactions.Length; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name">A string describing the user-action</param>
        public UserOperation(string Name)
        {
            myName = Name;
            Transactions = null;
        }
        /// <summary>
        /// Redo the user action stored in this transaction
        /// </summary>
        public void Redo()
        {
            if (Transactions != null)
                foreach (XmlNodeChangedEventArgs t in Transactions)
                    switch (t.Action)
                    {
                        case XmlNodeChangedAction.Insert:
                            if (t.Node.NodeType == XmlNodeType.Attribute)
                                t.NewParent.Attributes.Append((XmlAttribute)t.Node);
                            else
                                t.NewParent.AppendChild(t.Node);
                            break;
                        case XmlNodeChangedAction.Remove:
                            if (t.Node.NodeType == XmlNodeType.Attribute)
                                t.OldParent.Attributes.Remove((XmlAttribute)t.Node);
                            else
                                t.OldParent.RemoveChild(t.Node);
                            break;
                        case XmlNodeChangedAction.Change:
                            t.Node.Value = t.NewValue;
                            break;
                    }
        }
        /// <summary>
        /// Undo the user action stored in this transaction
        /// </summary>
        public void Undo()
        {
            XmlNodeChangedEventArgs t;
            if (Transactions != null)
                for (int i = Transactions.Length - 1; i >= 0; i--)
                {
                    t = Transactions[i];
                    switch (t.Action)
                    {
                        case XmlNodeChangedAction.Insert:
                            if (t.Node.NodeType == XmlNodeType.Attribute)
                                t.NewParent.Attributes.Remove((XmlAttribute)t.Node);
                            else
                                t.NewParent.RemoveChild(t.Node);
                            break;
                        case XmlNodeChangedAction.Remove:
                            if (t.Node.NodeType == XmlNodeType.Attribute)
                                t.OldParent.Attributes.Append((XmlAttribute)t.Node);
                            else
                                t.OldParent.InsertBefore(t.Node, NextSiblings[i]);
                            break;
                        case XmlNodeChangedAction.Change:
                            t.Node.Value = t.OldValue;
                            break;
                    }
                }
        }
        /// <summary>
        /// Marks changed the data sources (DatabaseHandlers by document) of the nodes of this user action
        /// </summary>
        public void MarkSourcesChanged(System.Collections.Hashtable Sources)
        {
            if (Transactions != null)
                foreach (XmlNodeChangedEventArgs t in Transactions)
                {
                    DatabaseHandler dbh = (DatabaseHandler)Sources[t.Node.OwnerDocument];
                    if (dbh != null)
                        dbh.SourceHandler.DataChanged = true;
                }
        }
        /// <summary>
        /// Add this transaction to the list of transactions within this user-action
        /// </summary>
        /// <param name="t">The transaction that is associated with this action</param>
        public void AddTransaction(XmlNodeChangedEventArgs t)
        {
            if (Transactions == null)
            {
                Transactions = new XmlNodeChangedEventArgs[] { t };
                NextSiblings = new XmlNode[] { t.Node.NextSibling };
                return;
            }
            int l = Transactions.Length;
            System.Array.Resize(ref Transactions, l + 1);
            Transactions[l] = t;
            System.Array.Resize(ref NextSiblings, l + 1);
            NextSiblings[l] = t.Node.NextSibling;
        }
    }
}

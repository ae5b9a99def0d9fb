/*
 * Pairs an event type with a message text in one public, mutable payload object.
 */
using System;

namespace DataToolBox
{
  public class DataManagerEventArgs
  {
    public DataManagerEventTypes Type;

    public string Message;

    /// <summary>
    /// Stores both arguments unchanged, with no checks, so the message may be null.
    /// </summary>
    public DataManagerEventArgs( DataManagerEventTypes t, string m )
    {
      Type=t;
      Message=m;
    }
  }
}

/*
 * Exception type offering the standard empty, message, and message-plus-inner-exception
 * constructors.
 */
using System;

namespace MonitoringInput.Exceptions
{
  public class MembersTreeException : Exception
  {
    public MembersTreeException() { }
    public MembersTreeException(string message) : base(message) { }
    public MembersTreeException(string message, Exception innerException) : base(message, innerException) { }
  }
}

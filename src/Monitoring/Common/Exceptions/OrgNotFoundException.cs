/*
 * An exception type that adds nothing to Exception; its three constructors pass their arguments
 * straight to the base class.
 */
using System;

namespace Monitoring.Common.Exceptions
{
	public class OrgNotFoundException : Exception
	{
		public OrgNotFoundException() : base() { }
		public OrgNotFoundException(string message) : base(message) { }
		public OrgNotFoundException(string message, Exception innerException) : base(message, innerException) { }
	}
}

/*
 * An exception type that adds nothing to Exception; its three constructors pass their arguments
 * straight to the base class.
 */
using System;

namespace Monitoring.Common.Exceptions
{
	public class MReportCitemIdsExistsException : Exception
	{
		public MReportCitemIdsExistsException() : base() { }
		public MReportCitemIdsExistsException(string message) : base(message) { }
		public MReportCitemIdsExistsException(string message, Exception innerException) : base(message, innerException) { }
	}
}

using System;

namespace Monitoring.Common.Exceptions
{
	/// <summary>
	/// Исключения бросается если не найден мониторинг с указанным ключём
	/// </summary>
	public class MonitoringLevelNotFoundException : Exception
	{
		/// <summary>
		/// Standard constructor set, so callers can pass a message and wrap an inner cause.
		/// </summary>
		public MonitoringLevelNotFoundException() : base() { }
		public MonitoringLevelNotFoundException(string message) : base(message) { }
		public MonitoringLevelNotFoundException(string message, Exception innerException) : base(message, innerException) { }
	}
}

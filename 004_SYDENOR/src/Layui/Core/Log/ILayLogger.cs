/*
 * Logging contract for info, warning and debug messages, plus errors that take an exception.
 */
using System;

namespace Layui.Core.Log
{
	public interface ILayLogger
	{
		void Info(string message);

		void Error(Exception exception);

		void Warn(string message);

		void Debug(string message);
	}
}

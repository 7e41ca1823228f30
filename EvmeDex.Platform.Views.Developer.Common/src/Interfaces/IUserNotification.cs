/*
 * Requests a user notification either from an exception or from a title and content.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IUserNotification
	{
		void RaiseNotificationRequestOfException(Exception ex);
		void RaiseNotificationRequest(string title, string content);
	}
}

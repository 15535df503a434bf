// Stand-in for Silverlight 5 (System.Windows.MessageBox); not Silverlight. The text is recorded and OK is the answer.
using System;
using Silverlight.StandIn;

namespace System.Windows
{
	public enum MessageBoxButton { OK = 0 }

	public enum MessageBoxResult { OK = 1 }

	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
		{
			Host.MessageBoxes.Add(messageBoxText);
			Host.Write("message: " + messageBoxText);
			return MessageBoxResult.OK;
		}
	}
}

/*
 * Declares what the application needs from a window that shows one form document: its native
 * handles, the FormView and current document, status and position text, window state, and
 * operations to open, close, activate and create windows.
 */
using System;
using System.Windows;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// A window that shows one form document in the native form viewer.
	/// </summary>
	public interface IHotFormsWindow
	{
		IntPtr Hwnd { get; }

		IntPtr FormViewCtrl { get; }

		FormView FormView { get; }

		IHotFormsDocument CurrentDoc { get; }

		string StatusText { get; set; }

		string StatusXY { get; set; }

		bool IsEnabled { get; }

		bool IsActive { get; }

		WindowState WindowState { get; set; }

		bool Activate();

		bool OpenDoc(string filePath);

		bool OpenDoc(IHotFormsDocument doc);

		bool Close(bool keepLastWindowOpen);

		void NotifyDocOpened(IHotFormsDocument pdoc);

		void NotifyDocClosed(IHotFormsDocument pdoc);

		IHotFormsWindow CreateNewWindow();

		void UpdateTitle();
	}
}

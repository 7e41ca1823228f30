/*
 * Registers a bubbling routed event, GotFocusByKeyboard, with attached-event style add and remove
 * helpers. Nothing shown here raises it.
 */
using System;
using System.Windows;

namespace EvmeDex.Platform.Controls {
	public static class FocusMeans {
		public static readonly RoutedEvent GotFocusByKeyboardEvent = EventManager.RegisterRoutedEvent("GotFocusByKeyboard", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FocusMeans));

		/// <summary>
		/// Accepts only a UIElement, because the handler is attached through UIElement.AddHandler.
		/// Any other DependencyObject gets an ArgumentException.
		/// </summary>
		public static void AddGotFocusByKeyboardHandler(DependencyObject d, RoutedEventHandler handler) {
			if (!(d is UIElement uiElement)) {
				throw new ArgumentException("Invalid parameter type.", nameof(d));
			}
			uiElement.AddHandler(GotFocusByKeyboardEvent, handler);
		}

		public static void RemoveGotFocusByKeyboardHandler(DependencyObject d, RoutedEventHandler handler) {
			if (!(d is UIElement uiElement)) {
				throw new ArgumentException("Invalid parameter type.", nameof(d));
			}
			uiElement.RemoveHandler(GotFocusByKeyboardEvent, handler);
		}
	}
}

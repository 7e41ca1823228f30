/*
 * Refresh blocks until the spinner's dispatcher runs an empty delegate queued at Render priority,
 * after earlier render-or-higher work.
 */
using System;
using System.Windows;
using System.Windows.Threading;


namespace EvmeDex.Platform.Controls {
  static class ExtensionMethods {
    public static void Refresh(this Spinner spinner) {
      spinner.Dispatcher.Invoke(DispatcherPriority.Render, s_emptyDelegate);
    }

    static Action s_emptyDelegate = delegate () { };
  }
}

/*
 * Maps a key press to Undo, Redo or nothing, using the key gestures WPF registers for
 * ApplicationCommands.Undo and Redo plus Alt+Backspace and Alt+Shift+Backspace. The table is built
 * once in the static constructor and only read afterwards by GetKeyCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace EvmeDex.Platform.Controls
{
  public class KeyCommandEvaluator
  {
    public enum KeyCommand
    {
      Undo,
      Redo,
      NotSpecified
    }

    static Dictionary<Tuple<Key, ModifierKeys>, KeyCommand> s_keyDictionary;
    
    /// <summary>
    /// Maps exact key and modifier pairs. The Alt+Backspace pairs are set, not added, as the
    /// standard gestures may already hold them.
    /// </summary>
    static KeyCommandEvaluator()
    {
      s_keyDictionary = new Dictionary<Tuple<Key, ModifierKeys>, KeyCommand>();
      foreach (var binding in ApplicationCommands.Undo.InputGestures)
      {
        if (binding is KeyGesture keyBinding)
        {
          s_keyDictionary.Add(new Tuple<Key, ModifierKeys>(keyBinding.Key, keyBinding.Modifiers), KeyCommand.Undo);
        }
      }
      s_keyDictionary[new Tuple<Key, ModifierKeys>(Key.Back, ModifierKeys.Alt)] = KeyCommand.Undo;

      foreach (var binding in ApplicationCommands.Redo.InputGestures)
      {
        if (binding is KeyGesture keyBinding)
        {
          // Add throws if the pair is already mapped, including by the Undo entries or the
          // Alt+Backspace pair set above.
          s_keyDictionary.Add(new Tuple<Key, ModifierKeys>(keyBinding.Key, keyBinding.Modifiers), KeyCommand.Redo);
        }
      }
      s_keyDictionary[new Tuple<Key, ModifierKeys>(Key.Back, ModifierKeys.Alt | ModifierKeys.Shift)] = KeyCommand.Redo;
    }

    public static KeyCommand GetKeyCommand(KeyEventArgs e)
    {
      // Tuple compares by value, so the lookup needs the exact modifier set: Ctrl+Shift+Z does not
      // match a Ctrl+Z entry.
      var keyTuple = new Tuple<Key, ModifierKeys>(e.Key, e.KeyboardDevice.Modifiers);
      if (s_keyDictionary.ContainsKey(keyTuple))
      {
        return s_keyDictionary[keyTuple];
      }
      return KeyCommand.NotSpecified;
    }
  }
}

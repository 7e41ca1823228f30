/*
 * Wraps a plugin's source operation as a bindable UI command. The file form takes a string target
 * parameter and the repository-wide form takes none. Each wrapper binds the operation's command
 * name into the execute and status delegates and caches the last CommandStatus. From that cache it
 * derives whether the command runs (only Enabled) and whether it shows (anything but Unavailable).
 * The file form refreshes its cache whenever the DelegateCommand queries CanExecuteCommand; the
 * global form refreshes only in RaiseCommandStatusChanged.
 */
using EvmeDex.Platform.SourceControl.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;

namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Class definition for file related plugin commands.
    /// </summary>
    public class SourceControlFileCommand : BindableBase
    {
        private ISourceOperation _operation;
        private Func<string, CommandStatus> _canExecuteMethod;
        private CommandStatus _canExecute;

        public SourceControlFileCommand(ISourceOperation operation,
            Action<string, string> execute,
            Func<string, string, CommandStatus> canExecute)
        {
            _operation = operation;
            // Fixes the command name into the status delegate, so a query only supplies the target
            // parameter.
            _canExecuteMethod = (parameter) => canExecute(_operation.Command, parameter);
            // Starting at Unavailable keeps the command collapsed until the first can-execute
            // query reports a real status.
            _canExecute = CommandStatus.Unavailable;

            // CanExecuteCommand is the predicate here, so every can-execute query also updates
            // visibility as a side effect.
            Command = new DelegateCommand<string>((parameter) => execute(_operation.Command, parameter), CanExecuteCommand);
        }

        public string CommandName
        {
            get
            {
                return _operation.Command;
            }
        }

        public string DisplayName
        {
            get
            {
                return _operation.DisplayName;
            }
        }

        public string CommandIcon
        {
            get
            {
                return _operation.CommandIcon;
            }
        }

        public DelegateCommand<string> Command
        {
            get;
            private set;
        }

        public Visibility CommandVisibility
        {
            get
            {
                if (_canExecute != CommandStatus.Unavailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public bool CanExecuteCommand(string parameter)
        {
            var canExecute = _canExecuteMethod(parameter);
            
            // PropertyChanged is raised only on a change. For example, Unavailable to Disabled
            // makes the command visible but still returns false.
            if (canExecute != _canExecute)
            {
                _canExecute = canExecute;
                this.RaisePropertyChanged("CommandVisibility");
            }

            return _canExecute == CommandStatus.Enabled;
        }

        public void RaiseCommandStatusChanged()
        {
            // The DelegateCommand re-queries CanExecuteCommand, which refreshes the cached status
            // and visibility.
            Command.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Class definition for repository related plugin commands.
    /// </summary>
    public class SourceControlGlobalCommand : BindableBase
    {
        private ISourceOperation _operation;
        private Func<CommandStatus> _canExecuteMethod;
        private CommandStatus _canExecute;

        public SourceControlGlobalCommand(ISourceOperation operation,
            Action<string> execute,
            Func<string, CommandStatus> canExecute)
        {
            _operation = operation;
            _canExecuteMethod = () => canExecute(_operation.Command);
            // Unlike the file form, the plugin's status delegate runs right away during
            // construction.
            _canExecute = _canExecuteMethod();

            Command = new DelegateCommand(() => execute(_operation.Command), () => CanExecuteCommand);
            // Every PropertyChanged for CanExecuteCommand, as raised in RaiseCommandStatusChanged,
            // makes the DelegateCommand raise CanExecuteChanged.
            Command.ObservesProperty(() => CanExecuteCommand);
        }

        public string DisplayName
        {
            get
            {
                return _operation.DisplayName;
            }
        }

        public DelegateCommand Command
        {
            get;
            private set;
        }

        public Visibility CommandVisibility
        {
            get
            {
                if (_canExecute != CommandStatus.Unavailable)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public bool CanExecuteCommand
        {
            get
            {
                return _canExecute == CommandStatus.Enabled;
            }
        }

        public void RaiseCommandStatusChanged()
        {
            // We must re-evaluate the boolean so we can let it fire
            // the CanExecuteCommand correctly.
            _canExecute = _canExecuteMethod();
            
            this.RaisePropertyChanged("CommandVisibility");
            this.RaisePropertyChanged("CanExecuteCommand");
        }
    }
}

/*
 * Adapts an action delegate and an optional predicate to WPF's `ICommand`, so XAML buttons can
 * bind to lambdas. The command never raises `CanExecuteChanged` itself. WPF asks `CanExecute`
 * again whenever `CommandManager` raises `RequerySuggested`.
 */
using System;
using System.Windows.Input;

namespace Dalvoria.Util
{
    /// <summary>
    /// デリゲートを呼び出すコマンド
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// 常に実行可能なコマンド
        /// </summary>
        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// 実行可否の判定付きコマンド
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action fails here at construction, so `Execute` can call it without a check.
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// 実行可否の再判定は WPF の CommandManager に任せる
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Subscribers are handed to `CommandManager.RequerySuggested`, so re-evaluating
            // enablement depends on WPF's requery and not on this class.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

using System;
using System.Windows.Input;

namespace Torritix.FeatureEnhancementPack.Common.Framework.Domain
{
    /// <summary>Event arguments that carry one value.</summary>
    public class EventArgs<T> : EventArgs
    {
        public T Data { get; set; }
    }

    /// <summary>A command that runs an action; whether it may act is left to the bound IsEnabled.</summary>
    public class RelayCommand : ICommand
    {
        readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}

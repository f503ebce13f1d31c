// Stand-in for Prism.Commands' DelegateCommand and DelegateCommand<T>, whose Execute returns an awaitable Task.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Handlers are dropped and no constructor takes a can-execute check, so, unlike Prism, the
        /// command never reports a change and is never disabled.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public Task Execute()
        {
            _action();
            return Task.CompletedTask;
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _action;

        public DelegateCommand(Action<T> action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public Task Execute(T parameter)
        {
            _action(parameter);
            return Task.CompletedTask;
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}

using System;
using System.Windows.Input;

namespace WinDebloat.Helpers
{
    /// <summary>
    /// Command that runs the delegate given to its constructor. It is always executable.
    /// </summary>
    public class FunctionCommand : ICommand
    {
        private readonly Action<object> Function;

        public FunctionCommand(Action<object> function)
        {
            Function = function;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Function(parameter);
        }
    }

    /// <summary>
    /// Command that hands its parameter on to the delegate as T.
    /// </summary>
    public class FunctionCommand<T> : FunctionCommand
    {
        public FunctionCommand(Action<T> function) : base(delegate (object parameter) { function((T)parameter); })
        {
        }
    }
}

/*
 * An ICommand whose behavior comes from two settable delegates. Without CanExecuteDelegate the
 * command is always enabled; without ExecuteDelegate Execute does nothing. CanExecuteChanged
 * handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries the command on its
 * own input events.
 */
using MahApps.Metro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA.ViewModel
{
    public class SimpleCommand : ICommand
    {
        public Predicate<Object> CanExecuteDelegate { get; set; }
        public Action<Object> ExecuteDelegate { get; set; }

        public Boolean CanExecute(Object parameter)
        {
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);

            return true; // if there is no can execute default to true
        }
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public void Execute(Object parameter)
        {
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }

    }
}

/*
 * Stand-in for CamoryUI's view-model base: property setters that raise PropertyChanged, with an
 * optional change callback, and commands made once per property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NotifyCommon;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CamoryUI
{
    public class UIVm : ObservableObject
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value changes.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, propertyName);
        }

        /// <summary>
        /// As SetValue, then calls the callback with the new and the old value.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, VmPropertyChangedCallback<T> callback, [CallerMemberName] string propertyName = null)
        {
            var oldValue = field;
            if (!SetProperty(ref field, value, propertyName))
                return false;
            callback?.Invoke(value, oldValue);
            return true;
        }

        /// <summary>
        /// The command of the calling property, made on its first read.
        /// </summary>
        protected ICommand EnsureCommand(Action execute, [CallerMemberName] string propertyName = null)
        {
            if (!_commands.TryGetValue(propertyName, out var command))
            {
                command = new RelayCommand(execute);
                _commands[propertyName] = command;
            }
            return command;
        }
    }
}

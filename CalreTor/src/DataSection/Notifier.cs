/*
 * Base class whose OnPropertyChanged raises PropertyChanged with the given name, doing nothing
 * when no handler is attached; subclass setters call it after storing values.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalreTor.DataSection
{
    class Notifier : INotifyPropertyChanged
    {

        

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // C# 6 - safer pattern
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

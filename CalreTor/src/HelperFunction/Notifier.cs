/*
 * Lets subclasses raise INotifyPropertyChanged through OnPropertyChanged, which passes the given
 * name to subscribers and does nothing when none are attached.
 */
using System.ComponentModel;


namespace CalreTor.HelperFunction
{
    class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

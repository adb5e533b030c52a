/*
 * A base class that gives business objects an id and a repository reference, each raising
 * PropertyChanged only when its value actually changes. Derived classes call
 * NotifyPropertyChanged, or its alias onPropertyChanged, from their own setters. Of the members
 * here, only Id is a DataMember, so Repositorio is left out of data-contract serialization.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Domain.bo
{
    /// <summary>
    /// Base of the business objects: an id, the repository that holds the object, and change
    /// notification for every property.
    /// </summary>
    [DataContract]
    public class BasicBO : INotifyPropertyChanged
    {
        private int id;
        private object repositorio;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public object Repositorio
        {
            get { return repositorio; }
            set
            {
                // The static Equals handles null on either side and otherwise uses the repository
                // object's own Equals.
                if (Equals(repositorio, value)) return;
                repositorio = value;
                NotifyPropertyChanged("Repositorio");
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void onPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}

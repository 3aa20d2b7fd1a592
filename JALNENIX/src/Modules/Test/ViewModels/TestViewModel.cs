/*
 * Bindable view model that exposes a string collection, filled once in its constructor, for a list
 * view to bind to.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace JALNENIX.Modules.Test.ViewModels
{
    public class TestViewModel : BindableBase
    {
        private ObservableCollection<string> _mylistitems;
        public ObservableCollection<string> MyListItems
        {
            get => _mylistitems;
            private set
            {
                // Assigning the same collection instance raises no change notification.
                if (Equals(MyListItems, value)) return;
                _mylistitems = value;
                OnPropertyChanged();
            }
        }

        public TestViewModel()
        {
            MyListItems = new ObservableCollection<string>();
            // Each pass appends fourteen alternating entries, so 20 passes give 280 items,
            // starting with "ONE" and ending with "Two".
            for (var i = 0; i < 20; i++)
            {
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
                MyListItems.Add("ONE");
                MyListItems.Add("Two");
            }
        }
    }
}

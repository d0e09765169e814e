/*
 * Holds an ordered, change-notifying list of Test instances, plus the raw Data bytes inherited
 * from DataBlob.
 */
namespace Quanorix.API.Test
{
    using System.Collections.ObjectModel;

    public class TestSequence:DataBlob
    {
        public ObservableCollection<Test> Tests { 
            get { return _tests; }
            protected set { ChangeProperty(ref _tests, value, nameof(Tests)); } 
        }
        private ObservableCollection<Test> _tests = new ObservableCollection<Test>();
    }
}

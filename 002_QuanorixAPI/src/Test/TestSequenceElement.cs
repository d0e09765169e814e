/*
 * Common base of tests and limits, holding the logger field that subclasses assign and the Enabled
 * flag (default true, with change notification). Test.Execute skips a disabled test, and a failure
 * against a disabled Limit does not clear AllInLimits.
 */
namespace Quanorix.API.Test
{
    using galverex.DataBinding;
    using System.ComponentModel;
    using galverex.Log;

    public abstract class TestSequenceElement : NotifyPropertyChanged
    {
        protected Logger _logger;

        [Category("Element")]
        [Description("Test element is enabled and will be performed during test sequence. Disabled TestBlocks will not be executed. Disabled Tests will be executed but the result not be accounted.")]
        public bool Enabled
        {
            get { return _enabled; }
            set { ChangeProperty(ref _enabled, value, nameof(Enabled)); }
        }
        private bool _enabled = true;
    }
}

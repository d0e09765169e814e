/*
 * Holds the settings a linearisation run reads: goal, method, index connection, mode, direction,
 * inversion, polynomial order and repetition count. Most raise change notifications, but
 * PolynominalOrder, Invert and Direction are plain auto-properties and notify nothing.
 */
namespace Quanorix.API.Linearisation
{
    public class LinearisationConfiguration : galverex.DataBinding.NotifyPropertyChanged
    {
        private GoalEnum _goal;
        private MethodEnum _method;
        private IndexConnectionEnum _indexConnection;
        private ModeEnum _mode;
        /// <summary>
        /// Starts at 4, the same count AUTOMATIC sets.
        /// </summary>
        private int _reps = 4;

        public GoalEnum Goal
        {
            get { return _goal; }
            set { ChangeProperty(ref _goal, value); }
        }
        public MethodEnum Method
        {
            get { return _method; }
            // Setting the method rewrites Repetitions first: AUTOMATIC gives 4, MANUAL gives
            // PolynominalOrder * 2 (16 with the default order 8), and FILE leaves it alone.
            // Repetitions therefore notifies before Method does.
            set
            {
                switch (value)
                {
                    case MethodEnum.AUTOMATIC:
                        Repetitions = 4;
                        break;
                    case MethodEnum.MANUAL:
                        Repetitions = PolynominalOrder * 2;
                        break;
                    case MethodEnum.FILE:
                        break;
                    default:
                        break;
                }

                ChangeProperty(ref _method, value);
            }
        }
        public IndexConnectionEnum IndexConnection
        {
            get { return _indexConnection; }
            set { ChangeProperty(ref _indexConnection, value); }
        }
        public ModeEnum Mode
        {
            get { return _mode; }
            set
            {
                ChangeProperty(ref _mode, value);
            }
        }
        public int PolynominalOrder
        {
            get; set;
        } = 8;
        public int Repetitions
        {
            get => _reps;
            set => ChangeProperty(ref _reps, value);
        }
        public bool Invert { get; set; }
        /// <summary>
        /// Defaults to UNDEFINED, which CalculateLUT treats as no direction scaling of the index
        /// offset.
        /// </summary>
        public LinearisationDirectionEnum Direction { get; set; }

        public enum LinearisationDirectionEnum
        {
            UNDEFINED,
            POSITIVE,
            NEGATIVE
        }

        public enum GoalEnum
        {
            NEW_LINEARISATION,
            VERIFICATION
        }

        public enum MethodEnum
        {
            AUTOMATIC,
            MANUAL,
            FILE
        }

        public enum IndexConnectionEnum
        {
            CONNECTED,
            NOT_CONNECTED
        }

        public enum ModeEnum
        {
            CONTINUOUS,
            TRIGGERED
        }
    }
}

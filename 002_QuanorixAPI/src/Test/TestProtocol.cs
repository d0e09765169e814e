/*
 * Shared state for one run over several tests: each Test reads Operator and Abort and writes
 * AllInLimits, HasThrownException and Abort, so one instance carries the outcome from test to
 * test.
 */
namespace Quanorix.API.Test
{
    using Quanorix.API.Definitions;
    using galverex.DataBinding;
    using Quanorix.API.Product;
    using Quanorix.API.Hardware;

    public class TestProtocol : NotifyPropertyChanged
    {
        public string Operator { get; set; } = string.Empty;
        
        /// <summary>
        /// Copied into every TestResult's ProtocolID; -1 until it is assigned.
        /// </summary>
        public int ID { get; set; } = -1;
        
        /// <summary>
        /// Starts true and is only ever cleared by the tests, so one failure stays visible to later
        /// tests, such as CommunicationTest's entry check.
        /// </summary>
        public bool AllInLimits { get; set; } = true;

        public Product Product { get; set; }

        public ProductConfiguration UserChoice { get; set; }

        public bool HasThrownException { get; set; }

        public TestAbortReasonEnum Abort {
            get { return _abort; }
            set { ChangeProperty(ref _abort, value, nameof(Abort)); }
        }
        private TestAbortReasonEnum _abort;

        public TestProtocol(string op, Product prod, ProductConfiguration pc)
        {
            Operator = op;
            Product = prod;
            UserChoice = pc;
        }
    }
}

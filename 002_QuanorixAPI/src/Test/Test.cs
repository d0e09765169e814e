/*
 * Base class for one test step. It owns the limits keyed by result name, the results of the latest
 * run, the chip condition, the state and the logger. Execute runs the element when it is enabled
 * and the protocol is not aborted: it clears the results, calls Prepare, execSpezialized and
 * Finish, then checks each result against its Limit, sums BlockValues into a "BLOCK" result and
 * clears protocol.AllInLimits on an enabled failure. Exceptions from the step are caught, logged
 * and marked on the protocol. State becomes FINISHED and Finished is raised on every call to an
 * enabled test, including one skipped because of an abort.
 */
namespace Quanorix.API.Test
{
    using System;
    using Quanorix.API.Hardware;
    using System.Linq;
    using galverex.Log;
    using galverex.DataBinding;
    using System.ComponentModel;
    using System.Collections.Generic;
    using Quanorix.API.Definitions;
    using System.Diagnostics;

    public abstract class Test : TestSequenceElement, ICloneable
    {
        public enum TestStateEnum
        {
            IDLE,
            ONGOING,
            FINISHED
        }

        public enum OverallTestResultEnum
        {
            SUCCEEDED,
            FAILED,
            FAILED_BUT_DISABLED
        }

        /// <summary>
        /// -1 means no Chip condition was given.
        /// </summary>
        private int _chipCondition = -1;
        private TestStateEnum _state;
        private int _activeChipIndex;
        /// <summary>
        /// Reserved name for block limit check
        /// </summary>
        public const string BLOCK_KEY = "BLOCK";

        /// <summary>
        /// Name of all results and conditions will be established when the class is instantiated(or the derived class).
        /// </summary>
        public string[] AvailableTestResultNames { get; protected set; } = new string[0];

        /// <summary>
        /// general chip condition (0 = all chips in chain)
        /// </summary>
        public int ChipCondition
        {
            get { return _chipCondition; }
            // Converts the 1-based chip number to a 0-based index: 3 gives 2, while 0 (all chips)
            // and -1 give 0.
            private set
            {
                _chipCondition = value;
                if (_chipCondition > 0)
                    ActiveChipIndex = _chipCondition - 1;
                else
                    ActiveChipIndex = 0;
            }
        }

        public TestStateEnum State
        {
            get { return _state; }
            protected set { ChangeProperty(ref _state, value, nameof(State)); }
        }

        public int ActiveChipIndex
        {
            get { return _activeChipIndex; }
            private set { ChangeProperty(ref _activeChipIndex, value, nameof(ActiveChipIndex)); }
        }

        private string _name = "N/A";

        /// <summary>
        /// Individual name of test element
        /// </summary>
        [Category("Element")]
        [Description("Test element name.")]
        public string Name
        {
            // The getter appends the condition suffix, so a test named "Supply" with Voltage V5
            // reads back as "Supply@V5".
            get { return _name + GetConditionString(); }
            set
            {
                ChangeProperty(ref _name, value, nameof(Name));
                UpdateLoggerName();
            }
        }
        protected void UpdateLoggerName()
        {
            // Called whenever Name or a condition part changes, so log entries carry the current
            // full name.
            _logger = new Logger("Test_" + Name);
        }

        /// <summary>
        /// First value is result key. Second value is test status.
        /// </summary>
        [Category("Result")]
        public Dictionary<string, Limit> Limits { get; set; } = new Dictionary<string, Limit>();

        [Category("Result")]
        public bool IsOK
        {
            get
            {
                // Returns false until a run completes and true for an empty Results. Otherwise it
                // needs every result OK; because TestResult.IsOK is false without a limit, an
                // unlimited result makes this false even though Execute only logs it.
                if (HasExecuted && Results != null)
                    return Results.Count > 0 && Results.Values.All(x => x.IsOK) || Results.Count == 0;
                else
                    return false;
            }
        }
        /// <summary>
        /// BlockResult exists only after Execute has run with a non-null protocol.
        /// </summary>
        public bool BlockIsOK { get { return BlockResult.IsOK; } }
        protected TestResult BlockResult { get { return _blockRes; } set { ChangeProperty(ref _blockRes, value, nameof(BlockResult)); } }

        /// <summary>
        /// First value is result key. Second value is result.
        /// </summary>
        [Category("Result")]
        public Dictionary<string, TestResult> Results { get; protected set; } = new Dictionary<string, TestResult>();

        [Category("Result")]
        public bool HasExecuted { get { return _hasExecuted; } protected set { ChangeProperty(ref _hasExecuted, value, nameof(HasExecuted)); } }

        /// <summary>
        /// Instanciate an new Test and init the logger object.
        /// </summary>
        /// <param name="name">Name of test element</param>
        public Test(string name)
        {
            Name = name;
            _logger = new Logger("Test_" + Name);
        }

        public event EventHandler<EventArgs> Finished;

        /// <summary>
        /// Sets conditios external. Conditions are given as strings in the format "testname=value". 
        /// </summary>
        /// <param name="conditions">String conditions</param>
        public virtual void SetConditions(string[] conditions)
        {
            // Only "Chip" is handled. "Chip=All" gives 0, and "Chip=3" gives 3. Text that is not
            // numeric or lies outside the Int16 range leaves the value unchanged, and "Chip=-2"
            // gives -2, which maps to index 0.
            foreach (var cond in conditions)
            {
                string[] keyVal = cond.Split('=');

                if (keyVal.Length == 2)
                {
                    if (keyVal[0] == "Chip")
                    {
                        if (keyVal[1] == "All") ChipCondition = 0;
                        else
                        {
                            if (Int16.TryParse(keyVal[1], out short chipNbr))
                            {
                                ChipCondition = chipNbr;
                            }
                        }
                    }
                }
            }
        }

        public virtual string GetConditionString()
        {
            return string.Empty;
        }

        public virtual void Prepare(TestProtocol p)
        {

        }

        protected abstract void execSpezialized(TestProtocol protocol);

        public virtual void Finish()
        {

        }

        /// <summary>
        /// HasExecuted keeps its value, so after a completed run IsOK returns true here, because
        /// Results is empty.
        /// </summary>
        public void Reset()
        {
            Results.Clear();
            State = TestStateEnum.IDLE;
        }

        public virtual void Execute(TestProtocol protocol)
        {

            if (Enabled)
            {

                try
                {
                    // A null protocol still runs the step but skips the block result and all limit
                    // checks.
                    if (protocol == null || protocol.Abort == TestAbortReasonEnum.None)
                    {
                        State = TestStateEnum.ONGOING;

                        Results.Clear();
                        HasExecuted = false;

                        if (protocol != null)
                            BlockResult = new TestResult(Name, protocol.ID, Limits.ContainsKey(BLOCK_KEY) ? Limits[BLOCK_KEY] : null, ChipCondition);

                        var stopwatch = new Stopwatch();

                        stopwatch.Start();
                        Prepare(protocol);
                        execSpezialized(protocol);
                        Finish();
                        HasExecuted = true;
                        stopwatch.Stop();

                        // The block sum starts at 0 and is built from the BlockValues of the
                        // results below.
                        if (BlockResult != null) BlockResult.Value = 0.0;

                        if (protocol != null)
                        {

                            foreach (var resName in Results.Keys)
                            {
                                TestResult res = Results[resName];

                                // Results that were never set (NaN) are not evaluated.
                                if (res != null && !Double.IsNaN(res.Value))
                                {
                                    if (res.Limits == null)
                                    {
                                        _logger.Info(string.Format("{0}: {1} [{2}]. No limits specified.", resName, res.Value, res.Unit));
                                    }
                                    else
                                    {
                                        if(res.ChipNbrInDevice > 0)
                                        {
                                            _logger.Debug(string.Format("{0}@ENC{1}: {2} [{3}]. Limits {4}/{5} [{6}], {7}{8}", resName, res.ChipNbrInDevice, res.Value, res.Unit, res.Limits?.Minimum??0.0, res.Limits?.Maximum??0.0, res.Unit, res.IsOK ? "Succeeded" : "Failed", res.Limits?.Enabled??true ? "" : ", Disabled"), "USER");
                                        }
                                        else
                                        {
                                            _logger.Debug(string.Format("{0}: {1} [{2}]. Limits {3}/{4} [{5}], {6}{7}", resName, res.Value, res.Unit, res.Limits?.Minimum ?? 0.0, res.Limits?.Maximum ?? 0.0, res.Unit, res.IsOK ? "Succeeded" : "Failed", res.Limits?.Enabled ?? true ? "" : ", Disabled"), "USER");
                                        }

                                        // A failing result with an enabled limit clears
                                        // AllInLimits. A failing result with a disabled limit,
                                        // like a passing one, adds its BlockValue. Example:
                                        // passing results with BlockValues 1 and 2 plus a failed,
                                        // disabled result with BlockValue 4 give a block of 7.
                                        if (!res.IsOK)
                                        {
                                            if (res.Limits?.Enabled ?? true)
                                            { 
                                                protocol.AllInLimits = false;
                                            }
                                            else
                                            {
                                                if (BlockResult != null)
                                                {
                                                    BlockResult.Value += res.Limits?.BlockValue ?? 0;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (BlockResult != null)
                                            {
                                                BlockResult.Value += res.Limits?.BlockValue ?? 0;
                                            }
                                        }
                                    }
                                }
                            }

                            // Stored after the loop, so the block result is not counted in its own
                            // sum; the indexer overwrites any earlier entry.
                            Results[BLOCK_KEY] = BlockResult;

                            if (BlockResult.ChipNbrInDevice > 0)
                            {
                                _logger.Debug(string.Format("BLOCK@ENC{0}: {1} [{2}]. Limits {3}/{4} [{5}], {6}, Duration: {7} [ms]", BlockResult.ChipNbrInDevice, BlockResult.Value, BlockResult.Unit, BlockResult.Limits?.Minimum ?? 0.0, BlockResult.Limits?.Maximum ?? 0.0, BlockResult.Unit, BlockResult.IsOK ? "Succeeded" : "Failed", stopwatch.ElapsedMilliseconds), "USER");
                            }
                            else
                            {
                                _logger.Debug(string.Format("BLOCK: {0} [{1}]. Limits {2}/{3} [{4}], {5}, Duration: {6} [ms]", BlockResult.Value, BlockResult.Unit, BlockResult.Limits?.Minimum ?? 0.0, BlockResult.Limits?.Maximum ?? 0.0, BlockResult.Unit, BlockResult.IsOK ? "Succeeded" : "Failed", stopwatch.ElapsedMilliseconds), "USER");
                            }

                            if (!BlockResult.IsOK)
                                protocol.AllInLimits = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every failure clears AllInLimits, but HasThrownException is set only when
                    // the abort reason is not LimitsNotMet, so a deliberate limits abort is not
                    // counted as an exception. An AssistException from the sensor reset is
                    // swallowed.
                    _logger.Error(string.Format("Test failed! {0}", e), LogItemCategory.Exception);
                    if (protocol != null)
                    {
                        protocol.AllInLimits = false;
                        if (protocol.Abort != TestAbortReasonEnum.LimitsNotMet)
                            protocol.HasThrownException = true;
                    }
                    try { InterfaceBoard.Instance.ResetSensor(); } catch (Quanorix.API.Exceptions.AssistException) { }
                }
                finally
                {
                    State = TestStateEnum.FINISHED;
                    Finished?.Invoke(this, new EventArgs());
                }
            }
        }

        private TestResult _blockRes;

        private bool _hasExecuted;

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares the Limits and Results dictionaries,
            // the logger and the Finished subscribers with the original.
            return this.MemberwiseClone();
        }
    }
}

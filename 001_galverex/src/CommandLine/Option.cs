/*
 * Describes one command-line option: its IDs, value type, optionality and default, plus the value
 * the parser stores. Value falls back to DefaultValue until the parser assigns it, and Reset
 * returns the option to that state.
 */
using System;
using System.Collections.Generic;

namespace galverex.CommandLine
{
    public class Option
    {
        private object _value;
        public List<Option> Dependencies { get; } = new List<Option>();

        protected Option(string name, string[] ids, Type valueType, bool isOptional, object defaultValue)
        {
            Name = name;
            IDs = ids;
            ValueType = valueType;
            IsOptional = isOptional;
            DefaultValue = defaultValue;
            _value = null;
        }

        /// <summary>
        /// Called by ParameterSet.Parse at the start of every parse, so values from an earlier
        /// parse do not remain.
        /// </summary>
        internal void Reset()
        {
            _value = null;
            HasValueChanged = false;
        }

        internal bool HasValueChanged { get; private set; }
        public bool IsDefaultValue => !HasValueChanged;
        /// <summary>
        /// True when the option takes a value argument, not when one was given; flags have no
        /// ValueType.
        /// </summary>
        public bool HasValue => ValueType != null;
        public bool IsUnnamed => IDs == null || IDs.Length == 0;
        public string[] IDs { get; }
        public string Name { get; }
        public bool IsOptional { get; set; }
        public object DefaultValue { get; set; }
        public object Value
        {
            get
            {
                if (!HasValueChanged)
                {
                    //DefaultValue might also be null!
                    return DefaultValue;
                }

                return _value;
            }

            internal set
            {
                _value = value;
                HasValueChanged = true;
            }
        }

        public Type ValueType { get; set; }
    }
}

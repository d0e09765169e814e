/*
 * Parses command-line arguments into a set of Option objects keyed by name. Parse first resets
 * every option and builds a lookup from each prefix-plus-ID spelling. It then walks the arguments:
 * known IDs take the next argument or become true, other arguments fill unnamed options in turn,
 * and unknown prefixed arguments become new string options. Validate checks the state Parse leaves
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galverex.Collections;
using galverex.Serialization.ParameterNodes;

namespace galverex.CommandLine
{
    public class ParameterSet : AssociativeList<string, Option>
    {
        public List<string> ParamPrefix { get; } = new List<string>();

        /// <summary>
        /// The default prefixes are "-" and "/"; the params constructors use only the prefixes
        /// given.
        /// </summary>
        public ParameterSet() : base(o => o.Name)
        {
            ParamPrefix.Add("-");
            ParamPrefix.Add("/");
        }

        public ParameterSet(params string[] paramPrefix) : base(o => o.Name)
        {
            ParamPrefix.AddRange(paramPrefix);
        }

        public ParameterSet(bool ignoreCase, bool ignoreUnknownParams, params string[] paramPrefix) : base(o => o.Name)
        {
            ParamPrefix.AddRange(paramPrefix);
            IgnoreCase = ignoreCase;
            IgnoreUnknownParams = ignoreUnknownParams;
        }

        public bool IgnoreCase { get; set; }
        public bool IgnoreUnknownParams { get; set; }

        /// <summary>
        /// Registers every prefix-plus-ID spelling, e.g. prefixes "-" and "/" with ID "v" give "-v"
        /// and "/v"; two options sharing a spelling make Dictionary.Add throw.
        /// </summary>
        private static void _insert(ref Dictionary<string, Option> optionDic, string prefix, Option opt, bool ignoreCase)
        {
            if (ignoreCase)
            {
                foreach (var id in opt.IDs)
                {
                    optionDic.Add((prefix + id).ToLower(), opt);
                }
            }
            else
            {
                foreach (var id in opt.IDs)
                {
                    optionDic.Add((prefix + id), opt);
                }
            }
        }

        public void Validate()
        {
            // Any option given on the command line whose dependencies were not all given fails
            // validation.
            if (this.Any(option => option.HasValueChanged && option.Dependencies.Any(d => !d.HasValueChanged)))
            {                
                throw new ArgumentException();
            }

            // An option that was not given passes only when it is optional; a required one that
            // Parse never set throws with its name.
            foreach (var option in this)
            {
                if (!option.HasValueChanged && option.IsOptional)
                {
                    continue;
                }

                if (!option.HasValueChanged)
                {
                    throw new ArgumentException("Missing Parameter: " + option.Name);
                }                
            }
        }

        public void Parse(string[] args)
        {
            // The lookup is rebuilt on each call, so options added since the last parse are found.
            var paramDic = new Dictionary<string, Option>();
            var unnamedParams = new List<Option>();
            foreach (var option in this)
            {
                option.Reset();

                if (option.IsUnnamed)
                {
                    unnamedParams.Add(option);
                    continue;
                }

                foreach (var paramPosfix in ParamPrefix)
                {
                    _insert(ref paramDic, paramPosfix, option, IgnoreCase);
                }
            }

            int unnamedIdx = 0;
            for (int i = 0; i < args.Length; ++i)
            {
                var str = args[i];

                if (IgnoreCase)
                {
                    // Only the lookup key is lowercased; values are read from the original args.
                    str = str.ToLower();
                }

                paramDic.TryGetValue(str, out var option);
                if (option != null)
                {
                    if (option.HasValue)
                    {
                        // A value-taking option as the last argument has no value to read.
                        if (i == args.Length - 1)
                        {
                            throw new ArgumentException();
                        }
                        
                        option.Value = ParameterNode.GetTypeConverter(option.ValueType).ConvertFromString(args[i + 1]);
                        // Skips the consumed value argument.
                        ++i;
                        continue;
                    }

                    // Options without a value type are set to true by their presence.
                    option.Value = true;
                    continue;
                }

                // Unnamed options are filled in the set's enumeration order, one per unmatched
                // argument; extra arguments fall through.
                if (unnamedParams.Count > unnamedIdx)
                {
                    var value = ParameterNode.GetTypeConverter(unnamedParams[unnamedIdx].ValueType).ConvertFromString(args[i]);
                    unnamedParams[unnamedIdx].Value = value;
                    ++unnamedIdx;
                    continue;
                }

                if (IgnoreUnknownParams)
                {
                    continue;
                }

                string name = str;
                foreach (var paramPosfix in ParamPrefix)
                {
                    if(name.StartsWith(paramPosfix))
                    {
                        name = name.Remove(0, paramPosfix.Length);
                        break;
                    }
                }

                // No prefix was stripped, so a plain unmatched argument is an error even though
                // unknown prefixed ones are accepted.
                if (name == str)
                {
                    throw new ArgumentException();
                }
                

                // An unknown prefixed argument becomes an optional string option named and
                // identified without its prefix, e.g. "-foo" gives "foo".
                var adhocOption = new Option<string>(name, null, new[] { name });
                // Registered only under the spelling seen, so later occurrences within this parse
                // must use the same prefix.
                paramDic.Add(str, adhocOption);
                // Add puts the option in the set, so Validate and later parses see it; on the next
                // pass it is found and, being a string option, takes the following argument.
                Add(adhocOption);
                //Reset i so it will be considered in the next iteration
                --i;
            }
        }
    }
}

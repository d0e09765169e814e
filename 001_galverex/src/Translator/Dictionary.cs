/*
 * Holds the translated texts of one language, read from parameter-node collections, and resolves
 * {name} placeholders in them by following links to other entries. AddTranslationNodes fills _dict
 * with texts keyed "prefix.key" and _links with link targets keyed "prefix.key.entryName". Lookups
 * through the indexer or Translate then pass the text to ProcessLinks, which recurses through the
 * indexer so that linked texts are resolved as well. A thread-static set of targets in progress,
 * shared by every instance on a thread, stops link chains that loop back.
 */
using galverex.Log;
using galverex.Serialization.ParameterNodes;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace galverex.Translator
{
    internal class Dictionary
    {
        const string Information = "Information";
        const string Translation = "Translation";

        public Language Language { get; }

        /// <summary>
        /// Maps the letter after a backslash to its control character, so stored text holding a
        /// literal backslash followed by n becomes a line break.
        /// </summary>
        private static readonly Dictionary<string, string> _escChars = new Dictionary<string, string>
        {
            { "a", "\a" },
            { "b", "\b" },
            { "f", "\f" },
            { "n", "\n" },
            { "r", "\r" },
            { "t", "\t" },
            { "v", "\v" }
        };
        private static readonly Regex _escCharsRegEx = new(@"\\(?<x>\w)", RegexOptions.Compiled);
        /// <summary>
        /// A placeholder name must start with a letter, so format items such as {0} are not treated
        /// as links and survive to string.Format.
        /// </summary>
        private static readonly Regex _translationLink = new(@"{(?<key>[a-zA-Z]+\w*)}", RegexOptions.Compiled);

        private readonly Logger _logger;
        /// <summary>
        /// Created on first use per thread, because an initializer on a thread-static field would
        /// run for one thread only.
        /// </summary>
        [System.ThreadStatic] private static HashSet<string> _resolving;
        private readonly System.Collections.Generic.Dictionary<string, string> _dict = new();
        private readonly System.Collections.Generic.Dictionary<string, Link> _links = new();

        public Dictionary(Language language)
        {
            this._logger = new Logger(nameof(Dictionary)) { Suffix = language.ToString()};
            Language = language;
        }

        public void AddTranslationNodes(IEnumerable<ParameterNodeCollection> translationNodes, string assemblyName)
        {
            List<string> missing = new();
            foreach (var node in translationNodes)
            {
                var informationCollection = node[Information];
                if (informationCollection == null || informationCollection.Count == 0)
                    throw new System.ArgumentException($"Invalid dictionary. No {Information} node available");

                if (informationCollection.Count > 1)
                    throw new System.ArgumentException($"Invalid dictionary. Multiple {Information} nodes found");

                // Without a Prefix the prefix is empty, so key "Open" is stored as ".Open"; with
                // prefix "Menu" it is stored as "Menu.Open".
                string prefix = informationCollection[0].GetValue("Prefix", string.Empty);

                foreach (var translationNode in node[Translation])
                {
                    string key = translationNode.GetValue<string>("Key");
                    string tkey = prefix + "." + key;
                    if (translationNode.ContainsKey(this.Language.ToString()))
                    {
                        string txt = translationNode.GetValue<string>(Language.ToString(), null);
                        bool useEscChars = true;
                        if (translationNode.ContainsKey("UseEscChars"))
                            useEscChars = translationNode.GetValue<bool>("UseEscChars");
                        if(useEscChars)
                            txt = _escCharsRegEx.Replace(txt, m => _escChars.TryGetValue(m.Groups["x"].ToString(), out var c) ? c : m.Value); // an unknown escape stays as written
                        // A duplicate full key makes Add throw; the error is logged and the first
                        // text is kept.
                        try
                        {
                            _dict.Add(tkey, txt);
                        }
                        catch (System.ArgumentException ex)
                        {
                            _logger.Error(ex, $"Error when trying to add key \"{key}\" with prefix \"{prefix}\" with value \"{txt}\" to language {Language}", LogItemCategory.PROGRAMMER);
                        }
                    }
                    else
                    {
                        missing.Add(tkey);
                    }
                    
                    foreach (var keyValueLink in translationNode)
                    {
                        // RelativeLink is tested first because it derives from Link; its target
                        // gets the prefix, so target "Name" under prefix "Menu" points to
                        // "Menu.Name".
                        if (keyValueLink.Value is RelativeLink link)
                        {
                            _links.Add(tkey + "." + keyValueLink.Key, new Link(link, prefix));
                        }
                        else if (keyValueLink.Value is Link linx)
                        {
                            _links.Add(tkey + "." + keyValueLink.Key, linx);
                        }
                    }
                }
            }

            if (missing.Count > 0)
            {
                StringBuilder sb = new();
                sb.Append($"Missing translations in assembly \"{assemblyName}\":\n");
                foreach (string key in missing)
                {
                    sb.Append($" - \"{key}\"\n");
                }
                _logger.Warning(sb.ToString(), LogItemCategory.PROGRAMMER);
            }
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException; only placeholders fall back to their raw
        /// form.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string rvalue = _dict[key];

                rvalue = ProcessLinks(key, rvalue);

                return rvalue;
            }
        }
        
        /// <summary>
        /// For example, text "Open {File} ({0})", with File linked to text "file" and argument 3,
        /// gives "Open file (3)".
        /// </summary>
        public string Translate(string key, params object[] args)
        {
            string rvalue = _dict[key.Trim()];
            // Links are resolved first, so their {name} placeholders never reach string.Format.
            rvalue = ProcessLinks(key, rvalue);

            rvalue = string.Format(rvalue, args);

            return rvalue;
        }

        public bool HasLinks(string input) => _translationLink.IsMatch(input);

        public string ProcessLinks(string key, string input)
        {
            return _translationLink.Replace(input, (match) =>
            {
                string linkKey = match.Groups["key"].Value;
                try
                {
                    var link = _links[key + "." + linkKey];
                    // A link back to a key still being resolved (a cycle) stays unresolved.
                    if (!(_resolving ??= new HashSet<string>()).Add(link.Target))
                        return "{" + linkKey + "}";
                    // Removing the target in finally keeps the set correct even when the lookup
                    // throws. The starting key is never added, so a loop from A to B to A expands
                    // A once more before the repeated B stops it.
                    try { return this[link.Target]; } finally { _resolving.Remove(link.Target); }
                }
                catch (System.Exception)
                {
                    return "{" + linkKey + "}";
                }
            });
        }

        public bool Contains(string key)
        {
            return _dict.ContainsKey(key);
        }
    }
}

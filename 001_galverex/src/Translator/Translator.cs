using System;
using System.Collections.Generic;
using System.IO;
using galverex.Config.LangDict;
using galverex.Log;
using galverex.Serialization.ParameterNodes;

namespace galverex.Translator
{
    /// <summary>
    /// An instance only adds a key prefix and an optional fixed language. The translations live in
    /// static per-language dictionaries shared by every instance and every assembly that registers
    /// files.
    /// </summary>
    public class Translator
    {
        private static readonly Logger _logger = new Logger(typeof(Translator).Name);
        private readonly Language _language;

        #region Constructors

        public string Prefix { get; } = string.Empty;

        public Translator(string prefix)
        {
            // A non-empty prefix is made to end with "." so prefix "Menu" and key "Open" look up
            // "Menu.Open". A blank prefix stays empty and keys are used as given.
            Prefix = prefix.Trim();
            if (Prefix != string.Empty && !Prefix.EndsWith("."))
                Prefix += ".";
        }

        public Translator(string prefix, Language lang)
        {
            Prefix = prefix.Trim();
            if (Prefix != string.Empty && !Prefix.EndsWith("."))
                Prefix += ".";

            _language = lang;
        }

        /// <summary>
        /// Prefix stays empty here, so keys are looked up unchanged.
        /// </summary>
        public Translator(Language lang)
        {
            _language = lang;
        }

        #endregion

        /// <summary>
        /// Container class that deals with translations contained in .dic files. It uses
        /// Tabs to arrange information hierarchically.
        /// Use Language to determine translations based on field identifiers which were
        /// loaded from a file.
        ///
        /// e.g. Translator["LABELERROR"]:
        /// This looks up the field deleclared as [LABELERROR] in the selected language file.
        /// </summary>
        private static readonly Dictionary<Language, Dictionary> _dictionaries = new Dictionary<Language, Dictionary>();

        /// <summary>
        /// No dictionary is ever created for Unknown, so while this stays Unknown every lookup
        /// falls through to DefaultLanguage.
        /// </summary>
        public static Language CurrentLanguage { get; set; } = Language.Unknown;

        public static Language DefaultLanguage { get; set; } = Language.English;

        /// <summary>
        /// Sets a message string that is returned if a key couldn't be found in the
        /// dictionary. It is used as a format string with the missing key as argument.
        /// </summary>
        public static string KeyNotFoundTranslation { get; set; } = "{0}";

        #region Initialization

        internal static void Init(string assemblyName)
        {
            AddToDictionary(GetDicFileNodes(Dictionaries.ResourceManager), assemblyName, (Language[])Enum.GetValues(typeof(Language)));
        }

        internal static void Init(string assemblyName, params Language[] languages)
        {
            AddToDictionary(GetDicFileNodes(Dictionaries.ResourceManager), assemblyName, languages);
        }

        /// <summary>
        /// Adds additional .dic files to the global Translator.
        /// </summary>
        public static void AddToDictionary(string searchPath, string assemblyName, params Language[] languages)
        {
            AddToDictionary(GetDicFileNodes(searchPath), assemblyName, languages);
        }

        public static void AddToDictionary(System.Resources.ResourceManager rM, string assemblyName, params Language[] languages)
        {
            AddToDictionary(GetDicFileNodes(rM), assemblyName, languages);
        }

        /// <summary>
        /// Adds additional .dic files to the global Translator.
        /// </summary>
        private static void AddToDictionary(List<ParameterNodeCollection> dicFileNodes, string assemblyName, params Language[] languages)
        {
            // An empty language list still registers the files, under English only.
            if (languages.Length == 0)
            {
                _logger.Warning($"No language was given for assembly \"{assemblyName}\", added english", LogItemCategory.PROGRAMMER);
                languages = new Language[] { Language.English };
            }

            foreach (var lang in languages)
            {
                // Unknown is skipped so it never gets a dictionary of its own.
                if (lang == Language.Unknown)
                    continue;

                // The first registration for a language creates its dictionary. Later calls merge
                // more nodes into the same one, so several assemblies share one dictionary per
                // language.
                if (!_dictionaries.ContainsKey(lang))
                {
                    var d = new Dictionary(lang);
                    _dictionaries.Add(lang, d);
                }

                _dictionaries[lang].AddTranslationNodes(dicFileNodes, assemblyName);
            }
        }

        /// <summary>
        /// Loads a list of all valid translation files from the given path.
        /// </summary>
        private static List<ParameterNodeCollection> GetDicFileNodes(string searchPath)
        {
            // Subfolders are searched too. A file that fails to parse is logged and skipped, and
            // the other files still load.
            var dicFiles = Directory.GetFiles(searchPath, "*.dic", SearchOption.AllDirectories);

            var allNodes = new List<ParameterNodeCollection>();
            foreach (var file in dicFiles)
            {
                try
                {
                    var dicParServer = ParameterNode.FromFile(file);
                    allNodes.Add(dicParServer);
                }
                catch (Exception e)
                {
                    _logger.Error(e, LogItemCategory.PROGRAMMER);
                }
            }

            return allNodes;
        }

        /// <summary>
        /// Loads a list of all valid translations from the given resources.
        /// </summary>
        private static List<ParameterNodeCollection> GetDicFileNodes(System.Resources.ResourceManager rM)
        {
            // Only the invariant-culture resource set is read. Both flags let it be created if
            // needed and looked up in parent cultures.
            var ressources = rM.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);

            var allNodes = new List<ParameterNodeCollection>();
            foreach (System.Collections.DictionaryEntry res in ressources)
            {
                try
                {
                    // Only string resources beginning with "<" count as dictionary content. All
                    // other resources are skipped without logging.
                    if (!(res.Value is string str && str.StartsWith("<")))
                        continue;

                    var dicParServer = ParameterNode.FromString(str);
                    allNodes.Add(dicParServer);
                }
                catch (Exception e)
                {
                    _logger.Error(e, LogItemCategory.PROGRAMMER);
                }
            }

            return allNodes;
        }

        #endregion

        /// <summary>
        /// Controles the behaviour if a key could not been translated. If set to true, Translate will
        /// throw a <see cref="KeyNotFoundException"/>.
        /// </summary>
        public static bool ThrowOnKeyNotFound { get; set; }

        /// <summary>
        /// Returns the translation for a key using the global current language
        /// </summary>
        /// <param name="key">The key, that is being used to </param>
        /// <returns>The translation for the key in selected CurrentLanguage</returns>
        public static string Translate(string key)
        {
            return Translate(key, CurrentLanguage);
        }

        /*
         * Resolves the following translation keys:
         * Key should reference to dictionary with key "#link".
         *
         * FORMAT: #link[Dictionary Key][Dictionary]
        */
        private static string ProcessUnresolvedLinks(string key, string translation, Language lang)
        {
            // Links left in a translation of lang are resolved through the DefaultLanguage
            // dictionary. Callers reach this only after checking that lang has a dictionary.
            if (_dictionaries[lang].HasLinks(translation))
            {
                translation = _dictionaries[DefaultLanguage].ProcessLinks(key, translation);
            }

            return translation;
        }

        /// <summary>
        /// Returns translation to given key.
        /// </summary>
        /// <param name="key">Key that is to be translated.</param>
        /// <param name="lang">The language that is to be used for translation.</param>
        /// <returns>The translation for the key in selected languge.</returns>
        public static string Translate(string key, Language lang)
        {
            string errorMsg;
            // Lookup order is lang first, then DefaultLanguage. A hit in the default dictionary is
            // returned without link processing.
            if (_dictionaries.ContainsKey(lang) || _dictionaries.ContainsKey(DefaultLanguage))
            {
                if (_dictionaries.ContainsKey(lang) && _dictionaries[lang].Contains(key))
                {
                    var keyTranslation = _dictionaries[lang][key];
                    return ProcessUnresolvedLinks(key, keyTranslation, lang);
                }

                if (_dictionaries.ContainsKey(DefaultLanguage) && _dictionaries[DefaultLanguage].Contains(key))
                {
                    return _dictionaries[DefaultLanguage][key];
                }

                errorMsg = $"Couldn't find key {key} in {lang} dictionary and in default ({DefaultLanguage}) dictionary";
                _logger.Error(errorMsg, LogItemCategory.PROGRAMMER);
                
                // With ThrowOnKeyNotFound off, the key is formatted into KeyNotFoundTranslation.
                // With "{0}" the key itself comes back; with "[{0}]", key "LABELERROR" gives
                // "[LABELERROR]".
                return ThrowOnKeyNotFound ? throw new KeyNotFoundException(errorMsg) : string.Format(KeyNotFoundTranslation, key);
            }

            errorMsg = $"Dictionary neither contains language {lang} or default ({DefaultLanguage}). Couldn't find key {key}";
            _logger.Error(errorMsg, LogItemCategory.PROGRAMMER);

            return ThrowOnKeyNotFound ? throw new KeyNotFoundException(errorMsg) : string.Format(KeyNotFoundTranslation, key);
        }

        /// <summary>
        /// Returns the translation for a key using the global current language
        /// </summary>
        /// <param name="key">The key, that is being used to </param>
        /// <param name="args">Optional replacement strings for placeholders in the translation. "{0}", "{1}", ...</param>
        /// <returns>The translation for the key in selected CurrentLanguage</returns>
        public static string Translate(string key, params object[] args)
        {
            return Translate(key, CurrentLanguage, args);
        }

        /// <summary>
        /// Returns translation to given key.
        /// </summary>
        /// <param name="key">Key that is to be translated.</param>
        /// <param name="lang">The language that is to be used for translation.</param>
        /// <param name="args">Optional replacement strings for placeholders in the translation. "{0}", "{1}", ...</param>
        /// <returns>The translation for the key in selected languge.</returns>
        public static string Translate(string key, Language lang, params object[] args)
        {
            // This overload does not log a missing key, and its exception message is only the key.
            if (_dictionaries.ContainsKey(lang) && _dictionaries[lang].Contains(key))
            {
                var langTranslation = _dictionaries[lang].Translate(key, args);
                return ProcessUnresolvedLinks(key, langTranslation, lang);
            }

            if (_dictionaries.ContainsKey(DefaultLanguage) && _dictionaries[DefaultLanguage].Contains(key))
                return _dictionaries[DefaultLanguage].Translate(key, args);

            return ThrowOnKeyNotFound ? throw new KeyNotFoundException(key) : string.Format(KeyNotFoundTranslation, key);
        }

        #region Overloaded Indexers

        // return global translation
        public string this[string key] => _language == Language.Unknown ? Translate($"{Prefix}{key}") : Translate($"{Prefix}{key}", _language);

        // return global translation
        public string this[string key, params object[] args] => _language == Language.Unknown ? Translate($"{Prefix}{key}", args) : Translate($"{Prefix}{key}", _language, args);

        // override language
        public string this[string key, Language lang] => Translate($"{Prefix}{key}", lang);

        // override language
        public string this[string key, Language lang, params object[] args] => Translate($"{Prefix}{key}", lang, args);

        #endregion
    }
}

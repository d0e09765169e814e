/*
 * Lets a key string call Translator.Translate directly, passing any language and format arguments
 * on unchanged.
 */
namespace galverex.Translator
{
    public static class StringTranslatorExtension
    {
        public static string Translate(this string str) => Translator.Translate(str);
        public static string Translate(this string str, Language lang) => Translator.Translate(str, lang);
        public static string Translate(this string str, params object[] args) => Translator.Translate(str, args);
        public static string Translate(this string str, Language lang, params object[] args) => Translator.Translate(str, lang, args);
    }
}

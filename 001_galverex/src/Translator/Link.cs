/*
 * Holds the key a translation placeholder points to; prefix "Menu" with relative target "Name"
 * gives "Menu.Name".
 */
namespace galverex.Translator
{
    public class Link
    {
        public Link()
        {
        }

        public Link(string target)
        {
            Target = target;
        }

        public Link(RelativeLink relLink, string prefix)
        {
            Target = prefix + "." + relLink.Target;
        }

        public string Target { get; set; } = string.Empty;
    }
}

namespace galverex.StringManipulations.Separators
{
    /// <summary>
    /// Supplies the one character that CsvString splits and joins on; subclasses need a
    /// parameterless constructor because of the new() constraint.
    /// </summary>
    public abstract class Separator
    {
        public abstract char SeparatorChar { get; }
    }

    public sealed class Tab : Separator
    {
        public override char SeparatorChar { get { return '\t'; } }
    }

    public sealed class Comma : Separator
    {
        public override char SeparatorChar { get { return ','; } }
    }

    public sealed class Semicolon : Separator
    {
        public override char SeparatorChar { get { return ';'; } }
    }

    /// <summary>
    /// Invariant-culture numbers use '.' as the decimal point, so such values split apart with this
    /// separator.
    /// </summary>
    public sealed class Point : Separator
    {
        public override char SeparatorChar { get { return '.'; } }
    }

    public sealed class VBar : Separator
    {
        public override char SeparatorChar { get { return '|'; } }
    }

    public sealed class Colon : Separator
    {
        public override char SeparatorChar { get { return ':'; } }
    }

    /// <summary>
    /// Negative numbers begin with '-', so they split apart with this separator.
    /// </summary>
    public sealed class Minus : Separator
    {
        public override char SeparatorChar { get { return '-'; } }
    }

    public sealed class Plus : Separator
    {
        public override char SeparatorChar { get { return '+'; } }
    }

    public sealed class Slash : Separator
    {
        public override char SeparatorChar { get { return '/'; } }
    }

    public sealed class Backslash : Separator
    {
        public override char SeparatorChar { get { return '\\'; } }
    }

    public sealed class Numbersign : Separator
    {
        public override char SeparatorChar { get { return '#'; } }
    }

}

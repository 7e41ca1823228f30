using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// A component that represents a text standard.
    /// </summary>
    public class TextFormat : Format
    {
        /// <summary>
        /// Initializes a new instance of the TextFormat class.
        /// </summary>
        public TextFormat() { }
        /// <summary>
        /// Initializes a new instance of the TextFormat class, using the given name.
        /// </summary>
        /// <param name="name">The name of this text standard.</param>
        public TextFormat(string name) : base(name) { }
        /// <summary>
        /// Initializes a new instance of the TextFormat class, using the given name and text.
        /// </summary>
        /// <param name="name">The name of this text standard.</param>
        /// <param name="text">The text value of this text standard.</param>
        public TextFormat(string name, string text) : base(name, text) { }

        /// <summary>
        /// Initializes a new instance of the TextFormat class, copying from the given TextFormat.
        /// </summary>
        /// <param name="fmt">The instance of TextFormat to copy from.</param>
        public TextFormat(TextFormat fmt, bool readOnly = false) : base(fmt, readOnly) { }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false)
        {
            // Goes through the TextFormat copy constructor so the copy keeps its concrete type and
            // still reports textFormatType. readOnly passes straight to Format's copy constructor.
            // Callers get a Component and must cast to reach TextFormat members.
            return new TextFormat(this, readOnly);
        }

        /// <summary>
        /// Indicates what type of component this is.
        /// </summary>
        public override CompType CompType { get { return CompType.textFormatType; } }

    }

    /// <summary>
    /// A component that represents a numeric standard.
    /// </summary>
    public class NumberFormat : Format
    {
        /// <summary>
        /// Initializes a new instance of the NumberFormat class.
        /// </summary>
        public NumberFormat() { }
        /// <summary>
        /// Initializes a new instance of the NumberFormat class, using the given name.
        /// </summary>
        /// <param name="name">The name of this numeric standard.</param>
        public NumberFormat(string name) : base(name) { }
        /// <summary>
        /// Initializes a new instance of the NumberFormat class, using the given name and text.
        /// </summary>
        /// <param name="name">The name of this numeric standard.</param>
        /// <param name="text">The text value of this numeric standard.</param>
        public NumberFormat(string name, string text) : base(name, text) { }

        /// <summary>
        /// Initializes a new instance of the NumberFormat class, copying from the given NumberFormat.
        /// </summary>
        /// <param name="fmt">The instance of NumberFormat to copy from.</param>
        public NumberFormat(NumberFormat fmt, bool readOnly = false) : base(fmt, readOnly) { }
 
         /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false)
        {
            // The NumberFormat copy constructor keeps the concrete type, so the copy reports
            // numberFormatType rather than some other format kind. The readOnly flag is handed to
            // Format unchanged. The result is typed as Component, so a cast is needed to use it as
            // a NumberFormat.
            return new NumberFormat(this, readOnly);
        }

        /// <summary>
        /// Indicates what type of component this is.
        /// </summary>
        public override CompType CompType { get { return CompType.numberFormatType; } }

    }

    /// <summary>
    /// A component that represents a date standard.
    /// </summary>
    public class DateFormat : Format
    {
        /// <summary>
        /// Initializes a new instance of the DateFormat class.
        /// </summary>
        public DateFormat() { }
        /// <summary>
        /// Initializes a new instance of the DateFormat class, using the given name.
        /// </summary>
        /// <param name="name">The name of this date standard.</param>
        public DateFormat(string name) : base(name) { }
        /// <summary>
        /// Initializes a new instance of the DateFormat class, using the given name and text.
        /// </summary>
        /// <param name="name">The name of this date standard.</param>
        /// <param name="text">The text value of this date standard.</param>
        public DateFormat(string name, string text) : base(name, text) { }

        /// <summary>
        /// Initializes a new instance of the DateFormat class, copying from the given DateFormat.
        /// </summary>
        /// <param name="fmt">The instance of DateFormat to copy from.</param>
        public DateFormat(DateFormat fmt, bool readOnly = false) : base(fmt, readOnly) { }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false)
        {
            // Copying through the DateFormat constructor keeps the result a DateFormat reporting
            // dateFormatType. Whether the copy is read-only depends only on the argument, not on
            // the source instance.
            return new DateFormat(this, readOnly);
        }

        /// <summary>
        /// Indicates what type of component this is.
        /// </summary>
        public override CompType CompType { get { return CompType.dateFormatType; } }

    }

    /// <summary>
    /// A component that represents a true/false standard.
    /// </summary>
    public class TrueFalseFormat : Format
    {
        /// <summary>
        /// Initializes a new instance of the TrueFalseFormat class.
        /// </summary>
        public TrueFalseFormat() { }
        /// <summary>
        /// Initializes a new instance of the TrueFalseFormat class, using the given name.
        /// </summary>
        /// <param name="name">The name of this true/false standard.</param>
        public TrueFalseFormat(string name) : base(name) { }
        /// <summary>
        /// Initializes a new instance of the TrueFalseFormat class, using the given name and text.
        /// </summary>
        /// <param name="name">The name of this true/false standard.</param>
        /// <param name="text">The text value of this true/false standard.</param>
        public TrueFalseFormat(string name, string text) : base(name, text) { }

        /// <summary>
        /// Initializes a new instance of the TrueFalseFormat class, copying from the given TrueFalseFormat.
        /// </summary>
        /// <param name="fmt">The instance of TrueFalseFormat to copy from.</param>
        public TrueFalseFormat(TrueFalseFormat fmt, bool readOnly = false) : base(fmt, readOnly) { }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false)
        {
            // The TrueFalseFormat copy constructor keeps the concrete type, so the copy reports
            // trueFalseFormatType. readOnly goes to Format unchanged, so a read-only source can
            // yield a writable copy.
            return new TrueFalseFormat(this, readOnly);
        }

        /// <summary>
        /// Indicates what type of component this is.
        /// </summary>
        public override CompType CompType { get { return CompType.trueFalseFormatType; } }

    }

    /// <summary>
    /// A component that represents a group standard.
    /// </summary>
    public class GroupFormat : Format
    {
        /// <summary>
        /// Initializes a new instance of the GroupFormat class.
        /// </summary>
        public GroupFormat() { }
        /// <summary>
        /// Initializes a new instance of the GroupFormat class, using the given name.
        /// </summary>
        /// <param name="name">The name of this group standard.</param>
        public GroupFormat(string name) : base(name) { }
        /// <summary>
        /// Initializes a new instance of the GroupFormat class, using the given name and text.
        /// </summary>
        /// <param name="name">The name of this group standard.</param>
        /// <param name="text">The text value of this group standard.</param>
        public GroupFormat(string name, string text) : base(name, text) { }

        /// <summary>
        /// Initializes a new instance of the GroupFormat class, copying from the given GroupFormat.
        /// </summary>
        /// <param name="fmt">The instance of GroupFormat to copy from.</param>
        public GroupFormat(GroupFormat fmt, bool readOnly = false) : base(fmt, readOnly) { }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false)
        {
            // The copy is built by the GroupFormat constructor so it stays a GroupFormat with
            // groupFormatType. readOnly is forwarded to Format as given. The Component return type
            // means callers cast before using GroupFormat members.
            return new GroupFormat(this, readOnly);
        }

        /// <summary>
        /// Indicates what type of component this is.
        /// </summary>
        public override CompType CompType { get { return CompType.groupFormatType; } }

    }
}

/*
 * Marks a library entry as a template: it answers true to the template check and sends visitors to
 * their template-specific handler.
 */
namespace EvmeDex.Platform.Answers
{
	public class LibTemplate : LibEntry
	{
		#region Constructors

		public LibTemplate() : base()
		{
		}

		public LibTemplate(LibTemplate other) : base(other)
		{
		}

		public LibTemplate(string title, string pathname) : base(title, pathname)
		{
			
		}

		#endregion

		#region Public methods

		public override bool IsTpl()
		{
			return true;
		}

		public override bool AcceptVisitor(ILibVisitor visitor)
		{
			// Double dispatch, so the visitor's own return value passes straight back to the
			// caller.
			return visitor.VisitTemplate(this);
		}

		#endregion
	}
}

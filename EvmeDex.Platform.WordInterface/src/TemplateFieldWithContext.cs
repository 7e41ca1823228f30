using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// A template field with the field it was made from and its place in the document. What a field may insert
	/// follows from that place: a picture control takes an image file; a field in a header, footer, note, comment or
	/// text box inserts no file; elsewhere a field may insert a template.
	/// </summary>
	public class TemplateFieldWithContext : TemplateField {
		public TemplateFieldWithContext(Field field, FieldContext context)
			: base(field.ToString(), GetInsertFileAllowed(context)) {
			Field = field;
			Context = context;
		}

		public Field Field { get; }
		public FieldContext Context { get; }

		static INSERT_FILE_ALLOWED GetInsertFileAllowed(FieldContext context) {
			if (context.IsPicture)
				return INSERT_FILE_ALLOWED.IMAGE_FILE;
			if (context.InHeaderFooter || context.InNoteOrComment || context.InTextBox)
				return INSERT_FILE_ALLOWED.NONE;
			return DefaultInsertFileAllowed;
		}
	}

	public class TemplateFieldCreator : ITemplateFieldCreator {
		public TemplateFieldWithContext CreateTemplateFieldWithContext(Field field, FieldContext context) =>
			new TemplateFieldWithContext(field, context);

		/// <summary>Each field's context is read again from the repository (tables may have come or gone).</summary>
		public void UpdateFieldContexts(System.Collections.Generic.IList<TemplateField> fieldList, IDocxFieldRepository fieldRepository) {
			for (int i = 0; i < fieldList.Count; i++) {
				if (fieldList[i] is TemplateFieldWithContext withContext) {
					fieldRepository.GetFieldContext(withContext.Field, out FieldContext context);
					fieldList[i] = CreateTemplateFieldWithContext(withContext.Field, context);
				}
			}
		}
	}
}

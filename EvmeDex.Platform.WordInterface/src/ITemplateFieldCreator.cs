/*
 * Contract for pairing a field with its context to make a template field, and for updating the
 * contexts of a list of template fields from a field repository.
 */
using System.Collections.Generic;

using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.WordInterface {
	public interface ITemplateFieldCreator {
		void UpdateFieldContexts(IList<TemplateField> fieldList, IDocxFieldRepository fieldRepository);
		TemplateFieldWithContext CreateTemplateFieldWithContext(Field field, FieldContext context);
	}
}

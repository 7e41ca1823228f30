/*
 * Holds an expression string and the value type it is expected to produce, as a parse item that
 * reports itself as an expression item. The three constructors pass the file path, the flags and
 * either a template context factory, a template context or a component context to the base class.
 * The getters return the stored values unchanged.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser {
	public class ExpressionParseItem : CompLibParseItem {
		private string _expression;
		private ValType _expectedType;

        /// <summary>
        /// Apart from the base call, each constructor only stores the expression and the expected
        /// type. Nothing is validated, so a null or empty expression is kept as given.
        /// </summary>
        public ExpressionParseItem(string itemFilePath,
                                   TemplateContextFactory templateContextFactory,
                                   string expression,
                                   ValType expectedType,
                                   uint itemFlags = default) : base(itemFilePath, templateContextFactory, itemFlags) {
            _expression = expression;
            _expectedType = expectedType;
		}

        public ExpressionParseItem(string itemFilePath,
                                   ITemplateContext templateContext,
                                   string expression,
                                   ValType expectedType,
                                   uint itemFlags = default) : base(itemFilePath, templateContext, itemFlags) {
            _expression = expression;
            _expectedType = expectedType;
		}

        public ExpressionParseItem(string itemFilePath,
                                   IComponentContext componentContext,
                                   string expression,
                                   ValType expectedType,
                                   uint itemFlags = default) : base(itemFilePath, componentContext, itemFlags) {
            _expression = expression;
            _expectedType = expectedType;
		}

		/// <summary>
		/// This fixed kind separates expression items from other parse items that share the base
		/// class.
		/// </summary>
		public override ParseItemType ParseItemType {
			get {
				return ParseItemType.ExpressionItem;
			}
		}

		public string GetExpression() {
			return _expression;
		}

		public ValType GetExpectedType() {
			return _expectedType;
		}

	}
}

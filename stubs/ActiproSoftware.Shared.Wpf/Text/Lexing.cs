// Stand-in for the Actipro text framework's lexing and parsing model: tokens, token ids, lexers, lexer
// targets, AST nodes (ActiproSoftware.Text.Lexing, .Lexing.Implementation, .Parsing, .Parsing.Implementation).
using System.Collections.Generic;

namespace ActiproSoftware.Text.Lexing
{
	public interface IToken
	{
		int Id { get; }
		string Key { get; }
		int StartOffset { get; }
		int EndOffset { get; }
		int Length { get; }
		TextRange TextRange { get; }
		TextPosition StartPosition { get; }
		TextPosition EndPosition { get; }
	}

	public interface ITokenIdProvider
	{
		int MinId { get; }
		int MaxId { get; }
		bool ContainsId(int id);
		string GetDescription(int id);
		string GetKey(int id);
	}

	/// <summary>Receives the tokens a lexer finds; returning false from OnTokenParsed stops the lexer.</summary>
	public interface ILexerTarget
	{
		void OnPreParse(ref int offset);
		bool OnTokenParsed(IToken token, object lexicalState);
		void OnPostParse(int endOffset);
	}

	public interface ILexer : IKeyedObject
	{
		TextRange Parse(TextSnapshotRange snapshotRange, ILexerTarget parseTarget);
	}

	/// <summary>A lexer target that keeps the tokens that touch a range.</summary>
	public class TokenCollectingLexerTarget : ILexerTarget
	{
		private readonly TextRange _range;

		public TokenCollectingLexerTarget(TextRange range) { _range = range; }

		public List<IToken> Tokens { get; } = new List<IToken>();

		public void OnPreParse(ref int offset) { }

		public bool OnTokenParsed(IToken token, object lexicalState)
		{
			if (token.EndOffset >= _range.FirstOffset && token.StartOffset <= _range.LastOffset)
				Tokens.Add(token);
			// Keeps going until a token starts past the range.
			return token.StartOffset <= _range.LastOffset;
		}

		public void OnPostParse(int endOffset) { }
	}
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
	/// <summary>A token with fixed offsets and positions; subclasses give the id.</summary>
	public abstract class TokenBase : IToken
	{
		protected TokenBase(int startOffset, int length, TextPosition startPosition, TextPosition endPosition)
		{
			StartOffset = startOffset;
			Length = length;
			StartPosition = startPosition;
			EndPosition = endPosition;
		}

		public abstract int Id { get; }
		public virtual string Key => Id.ToString();
		public int StartOffset { get; }
		public int Length { get; }
		public int EndOffset => StartOffset + Length;
		public TextRange TextRange => new TextRange(StartOffset, EndOffset);
		public TextPosition StartPosition { get; }
		public TextPosition EndPosition { get; }
	}
}

namespace ActiproSoftware.Text.Parsing
{
	public interface IAstNode
	{
		int Id { get; }
		IAstNode Parent { get; set; }
		IList<IAstNode> Children { get; }
	}
}

namespace ActiproSoftware.Text.Parsing.Implementation
{
	/// <summary>A node of a syntax tree; subclasses give the id.</summary>
	public abstract class AstNodeBase : IAstNode
	{
		public abstract int Id { get; }
		public IAstNode Parent { get; set; }
		public IList<IAstNode> Children { get; } = new List<IAstNode>();
	}
}

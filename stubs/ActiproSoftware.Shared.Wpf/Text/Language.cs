// Stand-in for the Actipro text framework's syntax language and its services: lexer, line commenter,
// text formatter, indent provider (ActiproSoftware.Text, ActiproSoftware.Text.Implementation).
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text
{
	public interface IKeyedObject
	{
		string Key { get; }
	}

	public interface ISyntaxLanguage : IKeyedObject
	{
		void RegisterService(object service);
		void RegisterService<T>(T service) where T : class;
		void UnregisterService<T>() where T : class;
		T GetService<T>() where T : class;
		IEnumerable<T> GetServices<T>() where T : class;
		void RegisterLexer(ILexer lexer);
		ILexer GetLexer();
		void RegisterLineCommenter(ILineCommenter commenter);
		ILineCommenter GetLineCommenter();
		void RegisterTextFormatter(ITextFormatter formatter);
		ITextFormatter GetTextFormatter();
		void RegisterIndentProvider(IIndentProvider provider);
		void UnregisterIndentProvider();
		IIndentProvider GetIndentProvider();
	}

	/// <summary>
	/// This interface has no members here, while the library's line commenter interface declares
	/// the operations that comment and uncomment lines.
	/// </summary>
	public interface ILineCommenter { }

	public interface ITextFormatter
	{
		void Format(TextSnapshotRange snapshotRange);
	}

	public enum IndentMode
	{
		None,
		Block,
		Smart,
	}

	public interface IIndentProvider
	{
		IndentMode Mode { get; }
		int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount);
	}
}

namespace ActiproSoftware.Text.Implementation
{
	/// <summary>A language: a key and a list of services, looked up by type (last registered first).</summary>
	public class SyntaxLanguage : ISyntaxLanguage
	{
		private readonly List<KeyValuePair<Type, object>> _services = new List<KeyValuePair<Type, object>>();

		public SyntaxLanguage(string key) { Key = key; }

		public string Key { get; }

		public void RegisterService(object service)
		{
			if (service != null)
				RegisterService(service.GetType(), service);
		}

		public void RegisterService<T>(T service) where T : class => RegisterService(typeof(T), service);

		private void RegisterService(Type type, object service)
		{
			_services.RemoveAll(p => p.Key == type);
			if (service != null)
				_services.Insert(0, new KeyValuePair<Type, object>(type, service));
		}

		public void UnregisterService<T>() where T : class => _services.RemoveAll(p => p.Key == typeof(T));

		public T GetService<T>() where T : class
		{
			var exact = _services.FirstOrDefault(p => p.Key == typeof(T)).Value as T;
			return exact ?? GetServices<T>().FirstOrDefault();
		}

		public IEnumerable<T> GetServices<T>() where T : class => _services.Select(p => p.Value).OfType<T>().ToList();

		public void RegisterLexer(ILexer lexer) => RegisterService<ILexer>(lexer);
		public ILexer GetLexer() => GetService<ILexer>();
		public void RegisterLineCommenter(ILineCommenter commenter) => RegisterService<ILineCommenter>(commenter);
		public ILineCommenter GetLineCommenter() => GetService<ILineCommenter>();
		public void RegisterTextFormatter(ITextFormatter formatter) => RegisterService<ITextFormatter>(formatter);
		public ITextFormatter GetTextFormatter() => GetService<ITextFormatter>();
		public void RegisterIndentProvider(IIndentProvider provider) => RegisterService<IIndentProvider>(provider);
		public void UnregisterIndentProvider() => UnregisterService<IIndentProvider>();
		public IIndentProvider GetIndentProvider() => GetService<IIndentProvider>();
	}

	/// <summary>Comments lines out by putting a delimiter at their start.</summary>
	public class LineBasedLineCommenter : ILineCommenter
	{
		/// <summary>
		/// Only the delimiter is stored, and nothing in this stub inserts or removes it, unlike the
		/// library's class, which comments lines out with it.
		/// </summary>
		public string StartDelimiter { get; set; }
	}
}

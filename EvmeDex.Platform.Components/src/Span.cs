/*
 * Span component holding two shorts, two strings and a modify flag; every setter routes through
 * the base SetValue with the property's name, and DeepCopy clones all fields through the copy
 * constructor, passing the read-only flag to the base.
 */
#nullable disable

namespace EvmeDex.Platform.Components
{
	public class Span : Component
	{
		private short _int1;
		private short _int2;
		private string _string1;
		private string _string2;
		private bool _userCanModify;

		public Span() : base()
		{
			_int1 = 0;
			_int2 = 0;
			_string1 = string.Empty;
			_string2 = string.Empty;
			// Both non-copy constructors start a span as modifiable, so only the copy constructor
			// can carry over a false flag.
			_userCanModify = true;
		}

		public Span(string name) : base(name)
		{
			_int1 = 0;
			_int2 = 0;
			_string1 = string.Empty;
			_string2 = string.Empty;
			_userCanModify = true;
		}

		/// <summary>
		/// Copies each field from other; the strings share references, which is fine because .NET
		/// strings are immutable.
		/// </summary>
		public Span(Span other, bool readOnly = false) : base(other, readOnly)
		{
			_int1 = other._int1;
			_int2 = other._int2;
			_string1 = other._string1;
			_string2 = other._string2;
			_userCanModify = other._userCanModify;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new Span(this, readOnly);
		}

		public short Int1
		{
			get => _int1;
			set => SetValue(ref _int1, value, "Int1");
		}

		public short Int2
		{
			get => _int2;
			set => SetValue(ref _int2, value, "Int2");
		}

		public string String1
		{
			get => _string1;
			set => SetValue(ref _string1, value, "String1");
		}

		public string String2
		{
			get => _string2;
			set => SetValue(ref _string2, value, "String2");
		}

		public bool UserCanModify
		{
			get => _userCanModify;
			set => SetValue(ref _userCanModify, value, "UserCanModify");
		}

		public override CompType CompType => CompType.spanType;
	}
}

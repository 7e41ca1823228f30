/*
 * A XAML markup extension that supplies the members of an enum type as a list, either as typed
 * values or as strings. A Nullable enum type is also accepted, and it adds a leading null entry in
 * both forms. The type is checked when it is set, and ProvideValue fails if no type was given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Markup;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class EnumListExtension : MarkupExtension
	{
		private Type _enumType;

		public EnumListExtension() { }

		public EnumListExtension(Type enumType)
		{
			EnumType = enumType;
		}

		[ConstructorArgument("enumType")]
		public Type EnumType
		{
			get { return _enumType; }
			set
			{
				if (value == _enumType) { return; }

				if (null != value)
				{
					// Nullable<T> is unwrapped so that a nullable enum passes the check; any other
					// type throws before it is stored.
					var enumType = Nullable.GetUnderlyingType(value) ?? value;

					if (!enumType.IsEnum)
					{
						throw new ArgumentException("Type must be for an Enum.");
					}
				}

				_enumType = value;
			}
		}

		public bool AsString { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (_enumType == null) { throw new InvalidOperationException("The EnumType must be specified."); }

			Type actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
			Array enumValues = Enum.GetValues(actualEnumType);

			if (AsString)
			{
				var values = new List<string>();

				if (actualEnumType != _enumType)
				{
					values.Add(null);
				}

				foreach (object val in Enum.GetValues(actualEnumType))
				{
					var strVal = val.ToString();
					// A member that carries a DescriptionAttribute is listed by its description
					// instead of its name.
					var attr = actualEnumType.GetField(strVal).GetCustomAttributes(typeof(DescriptionAttribute), false);

					if (attr.Length > 0)
					{
						strVal = ((DescriptionAttribute)attr[0]).Description;
					}

					values.Add(strVal);
				}

				return values.ToArray();
			}
			else
			{
				// A plain enum gets the Enum.GetValues array itself.
				if (actualEnumType == _enumType) { return enumValues; }

				// Index 0 is left null, so "no value" can be chosen, because the array
				// is typed to the Nullable enum.
				Array tempArray = Array.CreateInstance(_enumType, enumValues.Length + 1);
				// Each member moves up one slot, so three members give a four-slot array with null
				// first.
				for (int i = 0; i < enumValues.Length; i++)
				{
					tempArray.SetValue(enumValues.GetValue(i), i + 1);
				}
				return tempArray;
			}
		}
	}
}

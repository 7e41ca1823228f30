using System;
using System.ComponentModel;

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// Display text of enum members.
	/// </summary>
	public static class EnumExtensions
	{
		/// <summary>
		/// The member's description (a LocalizedDescriptionAttribute reads it from the resources), else the member name.
		/// </summary>
		public static string GetLocalizedDescription(this Enum value)
		{
			var field = value.GetType().GetField(value.ToString());
			var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
			return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
		}
	}
}

using System;
using EvmeDex.Platform.Utility;
using _Word = Microsoft.Office.Interop.Word;
using hd = EvmeDex.Platform.WordInterface;


namespace EvmeDex.Platform.WordAddIn
{
    public static class WordContentControlTypeMap
	{
		#region Map Definition

		/// <summary>
		/// Holds the map between interface (WordEnum) content control types and Word content control types.
		/// </summary>
		private static readonly ValueMap<hd.WordContentControlType, _Word.WdContentControlType> s_map =
			new ValueMap<hd.WordContentControlType, _Word.WdContentControlType>(
				new Tuple<hd.WordContentControlType, _Word.WdContentControlType>[]
				{
					Tuple.Create(hd.WordContentControlType.BuildingBlockGallery, _Word.WdContentControlType.wdContentControlBuildingBlockGallery),
					Tuple.Create(hd.WordContentControlType.CheckBox,             _Word.WdContentControlType.wdContentControlCheckBox),
					Tuple.Create(hd.WordContentControlType.ComboBox,             _Word.WdContentControlType.wdContentControlComboBox),
					Tuple.Create(hd.WordContentControlType.Date,                 _Word.WdContentControlType.wdContentControlDate),
					Tuple.Create(hd.WordContentControlType.DropdownList,         _Word.WdContentControlType.wdContentControlDropdownList),
					Tuple.Create(hd.WordContentControlType.Group,                _Word.WdContentControlType.wdContentControlGroup),
					Tuple.Create(hd.WordContentControlType.Picture,              _Word.WdContentControlType.wdContentControlPicture),
					Tuple.Create(hd.WordContentControlType.RepeatingSection,     _Word.WdContentControlType.wdContentControlRepeatingSection),
					Tuple.Create(hd.WordContentControlType.RichText,             _Word.WdContentControlType.wdContentControlRichText),
					Tuple.Create(hd.WordContentControlType.Text,                 _Word.WdContentControlType.wdContentControlText)
				},
				hd.WordContentControlType.Unknown,
				_Word.WdContentControlType.wdContentControlRichText);

		#endregion

		#region Public Methods

		/// <summary>
		/// Maps from a WdContentControlType to a ControlType.
		/// </summary>
		/// <param name="wordControlType">The WdContentControlType instance to map.</param>
		/// <returns>The mapped ControlType.</returns>
		public static hd.WordContentControlType GetContentControlType( _Word.WdContentControlType wordControlType )
		{
			return s_map.Convert( wordControlType );
		} // GetContentControlType

		/// <summary>
		/// Maps from a ControlType to a WdContentControlType.
		/// </summary>
		/// <param name="controlType">The ControlType instance to map.</param>
		/// <returns>The mapped WdContentControlType.</returns>
		public static _Word.WdContentControlType GetContentControlType( hd.WordContentControlType controlType )
		{
			// Converting Unknown yields rich text; WordContentControls.Add rejects Unknown before
			// this call.
			return s_map.Convert( controlType );
		} // GetContentControlType

		#endregion
    }// class WordContentControlTypeMap
}// namespace EvmeDex.Platform.WordAddIn

/*
 * Content control kinds used by IWordContentControl.Type and by adding controls, with Unknown as
 * the last member.
 */
namespace EvmeDex.Platform.WordInterface {
	public enum WordContentControlType {
		RichText,
		Text,
		Picture,
		ComboBox,
		DropdownList,
		BuildingBlockGallery,
		Date,
		Group,
		CheckBox,
		RepeatingSection,
		Unknown,
	}
}

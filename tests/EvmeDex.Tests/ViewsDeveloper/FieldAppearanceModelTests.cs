using EvmeDex.Platform.Views.Developer;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class FieldAppearanceModelTests
	{
		[Fact]
		public void StoredSettings_ComeBackWithTheirDelimitersAndFlags()
		{
			// Every flag the other way from the defaults, as the Word add-in stores them in the template.
			var settings = new FieldAppearanceModel
			{
				HasVariableType = true, HasFormats = false, HasAbbreviatedPlaceholderFields = true, HasComments = true,
				HasAbbreviatedInstructionFields = true, HasRepeatFormat = false, LeftDelimiter = "<<", RightDelimiter = ">>"
			};

			var read = FieldAppearanceModel.Deserialize(FieldAppearanceModel.Serialize(settings));

			Assert.NotNull(read);
			Assert.True(settings.Equals(read));
		}
	}
}

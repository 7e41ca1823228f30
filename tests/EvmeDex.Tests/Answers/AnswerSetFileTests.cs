/*
 * Checks that answers survive being written to XML and read back in both output forms, that an
 * answer set opened on a file that does not exist starts empty but still counts answers added
 * later, and that XML without the expected root is refused. MakeAnswers builds the collection that
 * each round trip sends through the serializer. RoundTrip stays in memory, with a StringBuilder
 * and a StringReader, so no file is touched.
 */
using System;
using System.IO;
using System.Text;
using EvmeDex.Platform.Answers;
using Xunit;

namespace EvmeDex.Tests.Answers
{
	public class AnswerSetFileTests
	{
		private static AnswerCollection MakeAnswers()
		{
			var answers = new AnswerCollection { Title = "Test answers" };
			void Add(string name, ValType type, Value value)
			{
				var answer = new Answer(name, type, value);
				answers.Add(new AnswerKey(name, type), answer);
			}
			Add("Client Name", ValType.Text, new TextValue("Ann Smith"));
			Add("Fee", ValType.Number, new NumberValue(1250.5));
			Add("Signed", ValType.TrueFalse, new TrueFalseValue(true));
			// The arguments are day, month and year in that order, as the assertion expecting new
			// DateTime(1990, 6, 3) shows.
			Add("Start Date", ValType.Date, new DateValue(3, 6, 1990));
			Add("Middle Name", ValType.Text, new UnansweredValue());
			return answers;
		}

		private static AnswerCollection RoundTrip(AnswerCollection answers, bool write2017)
		{
			var xml = new StringBuilder();
			// write2017 chooses which of the two output forms is written; the theory runs the test
			// once with each.
			AnswerXmlSerializer.SerializeAnswerCollection(xml, answers, true, write2017);
			return AnswerXmlSerializer.DeserializeAnswerCollection(new StringReader(xml.ToString()));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AnswerSet_WrittenAndReadBack_KeepsEachAnswerTypeAndTheUnansweredOne(bool write2017)
		{
			AnswerCollection read = RoundTrip(MakeAnswers(), write2017);

			Assert.Equal("Ann Smith", ((TextValue)read.Find(new AnswerKey("Client Name", ValType.Text)).GetValue()).GetText());
			Assert.Equal(1250.5, ((NumberValue)read.Find(new AnswerKey("Fee", ValType.Number)).GetValue()).GetNumber().GetDouble(), 6);
			Assert.True(((TrueFalseValue)read.Find(new AnswerKey("Signed", ValType.TrueFalse)).GetValue()).GetBool());
			Assert.Equal(new DateTime(1990, 6, 3), ((DateValue)read.Find(new AnswerKey("Start Date", ValType.Date)).GetValue()).GetDate());
			Answer middle = read.Find(new AnswerKey("Middle Name", ValType.Text));
			// The unanswered entry may be dropped, stored with no value, or kept as Unanswered;
			// any of the three passes, but it must not come back as text.
			Assert.True(middle == null || middle.GetValue() == null || middle.GetValue().Type() == ValType.Unanswered);
		}

		[Fact]
		public void AnswerSet_OpenedFromAMissingFile_StartsEmptyAndCountsAnswersAddedLater()
		{
			// A file named after a fresh Guid in the temp folder cannot exist yet, so opening it
			// takes the missing-file path.
			var location = new AnswerSetLocation_File(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".anx"));
			IAnswerSet answerSet = AnswerSet.CreateAnswerSet(AnswerSetLocationType.ANSWERSETLOCATION_FILE, location);

			Assert.Equal(AnswerSetError.ANS_IO_FILE_DOESNT_EXIST_ERROR, answerSet.GetLastError());
			Assert.Equal(0, answerSet.GetAnswerCount());
			answerSet.AddOrUpdateAnswer(new Answer("Client Name", ValType.Text, new TextValue("Ann Smith")));
			Assert.Equal(1, answerSet.GetAnswerCount());
		}

		[Fact]
		public void AnswerSet_NotAnAnswerFile_IsRejected()
		{
			Assert.ThrowsAny<Exception>(() => AnswerXmlSerializer.DeserializeAnswerCollection(new StringReader("<notAnswers/>")));
		}
	}
}

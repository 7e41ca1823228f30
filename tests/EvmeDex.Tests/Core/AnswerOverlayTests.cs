/*
 * Checks AnswerCollection.OverlayJsonAnswers, which takes one JSON object per answer: n is the
 * name, t a type code and v the value.
 */
using System;
using EvmeDex.Core.InterviewService.Models;
using EvmeDex.Platform.Answers;
using Xunit;

namespace EvmeDex.Tests.Core
{
	/// <summary>The interview service laying answers posted by the browser over a session's stored answers.</summary>
	public class AnswerOverlayTests
	{
		[Fact]
		public void OverlayJsonAnswers_ReplacesRemovesAndAddsAnswersByNameAndType()
		{
			var stored = new AnswerCollection();
			var client = new Answer("Client", ValType.Text, new TextValue("Ann"));
			// The dont-save flag is set on the stored answer so the test can see that replacing
			// its value keeps the flag.
			client.SetDontSave();
			stored[new AnswerKey("Client", ValType.Text)] = client;
			stored[new AnswerKey("Urgent", ValType.TrueFalse)] = new Answer("Urgent", ValType.TrueFalse, new TrueFalseValue(true));

			stored.OverlayJsonAnswers(new[]
			{
				"{\"n\":\"Client\",\"t\":\"TX\",\"v\":\"Bob\"}",
				"{\"n\":\"Urgent\",\"t\":\"TF\"}",
				"{\"n\":\"Due\",\"t\":\"DA\",\"v\":\"2024-06-13\"}",
				"{\"n\":\"Odd\",\"t\":\"ZZ\",\"v\":\"x\"}"
			});

			var newClient = stored[new AnswerKey("Client", ValType.Text)];
			Assert.Equal("Bob", ((TextValue)newClient.GetValue()).GetText());
			Assert.True(newClient.IsDontSave);
			// An entry sent with no "v" removes the stored answer.
			Assert.False(stored.ContainsKey(new AnswerKey("Urgent", ValType.TrueFalse)));
			Assert.Equal(new DateTime(2024, 6, 13), ((DateValue)stored[new AnswerKey("Due", ValType.Date)].GetValue()).GetDate());
			// 2 answers remain: Client and the new Due; Urgent was removed and Odd, with its
			// unknown type code, was not added.
			Assert.Equal(2, stored.Count);
		}
	}
}

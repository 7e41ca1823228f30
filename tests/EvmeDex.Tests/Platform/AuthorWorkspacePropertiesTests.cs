/*
 * Checks that AuthorWorkspaceProperties written by ToXml read back through FromXml with the same
 * workspace id and upload destinations. It also checks that FromXml throws on a document in the
 * properties namespace that holds an element it does not expect.
 */
using EvmeDex.Platform;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Platform
{
	public class AuthorWorkspacePropertiesTests
	{
		[Fact]
		public void WorkspaceProperties_RoundTripThroughTheValidatedXml()
		{
			var properties = new AuthorWorkspaceProperties();
			// The id is generated so that the comparison below checks a value that ToXml had to
			// write.
			properties.GenerateNewAuthorWorkspaceId();
			var destination = new UploadDestination();
			destination.SetString("Name", "Team hub");
			destination.SetString("UploadUrl", "https://hub.example/upload");
			properties.UploadDestinations.Add(destination);

			string xml = properties.ToXml();
			AuthorWorkspaceProperties read = AuthorWorkspacePropertiesXmlSerializer.FromXml(xml);

			Assert.Equal(properties.AuthorWorkspaceId, read.AuthorWorkspaceId);
			Assert.Single(read.UploadDestinations);
			Assert.Equal("Team hub", read.UploadDestinations[0].GetString("Name"));
			Assert.Equal("https://hub.example/upload", read.UploadDestinations[0].GetString("UploadUrl"));
		}

		[Fact]
		public void WorkspaceProperties_OfAnotherSchema_AreRefused()
		{
			Assert.ThrowsAny<System.Exception>(() => AuthorWorkspacePropertiesXmlSerializer.FromXml(
				"<?xml version=\"1.0\"?><hd:authorWorkspaceProperties xmlns:hd=\"http://www.evmedex.com/schemas/author_workspace_properties/2017\"><hd:unknown/></hd:authorWorkspaceProperties>"));
		}
	}
}

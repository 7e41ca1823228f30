/*
 * Contract for writing, checking and removing an evaluation token kept under a given subfolder,
 * each reporting a bool.
 */
namespace EvmeDex.Licensing
{
	public interface ITrialLicenseTokenPersistence
	{
		bool WriteEvalToken(string strProduct, int productId, string subFolderName);
		bool AlreadyHasEvalToken(string strProduct, int productId, string subFolderName);
		bool RemoveEvalToken(string strProduct, string subFolderName);
	}
}

/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace EvmeDex.Platform.Utility
{
    public class HDPDFSecurityData
    {
        public HDPDFSecurityData()
        {
        }
    }
}

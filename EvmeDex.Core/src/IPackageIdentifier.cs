namespace EvmeDex.Core;

/// <summary>
/// An opaque identifier of a template package; each host names its packages in its own way.
/// </summary>
public interface IPackageIdentifier
{
}

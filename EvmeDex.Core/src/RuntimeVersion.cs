using System;

namespace EvmeDex.Core;

/// <summary>
/// The interview runtime a package needs: the product that built it and its version. Used as a dictionary key.
/// </summary>
public sealed class RuntimeVersion : IEquatable<RuntimeVersion>
{
  public RuntimeVersion(ProductVersion product, string version)
  {
    Product = product;
    Version = version;
  }

  public RuntimeVersion(ProductVersion product, int version) : this(product, version.ToString(System.Globalization.CultureInfo.InvariantCulture))
  {
  }

  public ProductVersion Product { get; }
  public string Version { get; }

  public bool Equals(RuntimeVersion other) => other != null && Product == other.Product && string.Equals(Version, other.Version, StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as RuntimeVersion);
  public override int GetHashCode() => Product.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Version ?? string.Empty);
  public override string ToString() => $"{Product} {Version}";
}

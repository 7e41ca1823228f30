namespace EvmeDex.Core
{
  /// <summary>
  /// The Interview version to use in Author, which ultimately passes this info to the Developer documents and manifest.
  /// </summary>
  public enum TargetInterviewVersion
  {
    /// <summary>
    /// The interview version that ships with or similar to the client version.
    /// </summary>
    Default,
    /// <summary>
    /// Default lets the client choose; I1 and I2 pin a specific interview version.
    /// </summary>
    I1,
    I2
  }
}

using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Options
{
  /// <summary>
  /// Defines a function signature for creating a new <seealso cref="IOptionsPageViewModel" />.
  /// </summary>
  /// <param name="model">The model for which to create an <seealso cref="IOptionsPageViewModel" />.</param>
  /// <returns>A new <seealso cref="IOptionsPageViewModel" />.</returns>
  public delegate IOptionsPageViewModel InjectNewOptionsPageViewModel(IOptionsModel model);
}

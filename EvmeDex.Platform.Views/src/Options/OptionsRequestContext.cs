using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Request context of the options dialog: its title; <see cref="RequestContextBase.Confirmed"/> tells whether the changes were saved.
    /// </summary>
    public class OptionsRequestContext : RequestContextBase
    {
        private readonly string _title;

        public OptionsRequestContext(string title)
        {
            _title = title;
        }

        public override string Title => _title;
    }
}

using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// One input mask of the user's list, as edited in the input mask editor.
    /// </summary>
    public class InputMask : BindableBase
    {
        private string _mask;

        public InputMask(string mask)
        {
            _mask = mask;
        }

        public string Mask
        {
            get { return _mask; }
            set { SetProperty(ref _mask, value); }
        }
    }
}

/*
 * A window that can be given a new model of reference type T.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    public interface IReusableWindow<T> where T : class
    {
        void SetNewModel(T model);
    }
}

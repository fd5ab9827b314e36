/*
 * Callback for a story variable change, giving its name and new value.
 */
namespace Teltedor
{
    public interface IStoryVariableObserver {
        void OnVariableChanged(string variableName, object newValue);
    }
}

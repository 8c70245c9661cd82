// An element that can be selected (used by ElementSetWithSelectableElements<T>).
namespace UnityTools.Common
{
    /// <summary>
    /// The selection state is changed through SetSelected.
    /// </summary>
    public interface ISelectableElement
    {
        bool IsSelected { get; }
        void SetSelected(bool selected);
    }
}

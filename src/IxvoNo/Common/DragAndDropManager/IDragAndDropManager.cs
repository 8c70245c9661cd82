// Matches registered draggables with the drop zones they are dragged over and hands the intention to both on drop.
namespace IxvoNo.Common.DragAndDropManager
{
    public interface IDragAndDropManager<T>
    {
        /// <summary>
        /// DragAndDropManager ignores null and already registered draggables and zones.
        /// </summary>
        void Register(IDraggable<T> draggable);
        void Register(IDropZone<T> dropZone);
    }
}

namespace IxvoNo.DTS.Enums
{
    public enum DragAndDropIntention
    {
        MoveToTrashBin,
        MergeTwoTeamsIntoOne
    }
}

namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// MoveToTrashBin is 0, so a default value is that intention. The aliases share its value, so a
    /// switch takes one case for it.
    /// </summary>
    public enum DragAndDropIntention
    {
        MoveToTrashBin,
        MergeTwoTeamsIntoOne,

        // the spellings that the draggables and drop zones use; the trash bin's two spellings are one intention
        MarkForDeletion = MoveToTrashBin,
        Delete = MoveToTrashBin,
        Teams_MergeTeams = MergeTwoTeamsIntoOne
    }
}

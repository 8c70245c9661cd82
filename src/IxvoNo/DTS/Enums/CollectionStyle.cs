namespace IxvoNo.DTS.Enums
{
    public enum CollectionStyle : byte
	{
        Grid = 10,
        List = 20,

        // the spellings that the documents window and the style switcher use for the icon grid
        Icon_MiddleCol_DetailsRightCol = Grid,
        ButtonsWithLabels = Grid
	}
}

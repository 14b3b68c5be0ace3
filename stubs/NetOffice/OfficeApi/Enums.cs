// Stand-in for NetOffice's OfficeApi.dll: the enums the project's files name.
namespace NetOffice.OfficeApi.Enums
{
    public enum MsoAlignCmd
    {
    }

    public enum MsoTriState
    {
        msoFalse = 0,
        msoTrue = -1
    }
}

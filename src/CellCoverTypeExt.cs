/// <summary>
/// Classifies cookie, double cookie and broken double cookie as covers.
/// </summary>
public static class CellCoverTypeExt
{
    public static bool IsCover( this CellCoverType c)
    {
        return c == CellCoverType.COOKIE || c == CellCoverType.DOUBLE_COOKIE || c == CellCoverType.DOUBLE_COOKIE_BROKEN;
    }
}

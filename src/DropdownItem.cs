/// <summary>
/// A piece that only falls: it never matches, boosters pass it by, the shuffle leaves it. When it
/// lands on a HOLE cell it is collected and flies to its goal.
/// </summary>
public class DropdownItem : MoveableItem
{
    protected override void CellChanged()
    {
        base.CellChanged();
        if (cell != null && cell.type == CellType.HOLE)
            collected = true;
    }
}

/*
 * Takes cells and empty cells from the pool, parents them under the GridState and broadcasts
 * "Reused" to their objects so they reset. For Cell, only type is set here; row, column and
 * moveDirection must be set by the caller before Init. A NONE type gives null and takes nothing
 * from the pool.
 */
using UnityEngine;

public class CellFactory : MonoBehaviour
{
    [SerializeField] private GameObject prefabCell;
    [SerializeField] private GameObject prefabEmptyCell;

    private GridState state;

    private void  Awake()
    {
        state = FindObjectOfType<GridState>();    
    }

    public Cell Create(CellType type)
    {
        if (type == CellType.NONE)
            return null;
        
        Cell cell = prefabCell.GetComponent<Cell>().PoolGetOrCreate<Cell>();
        cell.transform.parent = state.transform;
        cell.type = type;
        Broadcaster.Broadcast("Reused", null, cell.gameObject);
        return cell;
    }

    public CellEmpty.EmptyCell CreateEmptyCell(int row, int column)
    {
        var cell = prefabEmptyCell.GetComponent<CellEmpty.EmptyCell>().PoolGetOrCreate();
        cell.transform.parent = state.transform;
        cell.row = row;
        cell.column = column;
        Broadcaster.Broadcast("Reused", null, cell.gameObject);
        return cell;
    }
}

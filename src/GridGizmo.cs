/*
 * Draws an editor gizmo of a 9-column, 10-row grid: a translucent box sized by the object's world
 * scale and a green unit wire cube per cell. Each cell is labelled with icons reading row, dash,
 * column.
 */
using UnityEngine;

#pragma warning disable 0168

public class GridGizmo : MonoBehaviour {

    public GridGizmo() {
    }

    void OnDrawGizmos() {
        Gizmos.color = new Color(0, 0, 0, 0.2f);
        var scale = new Vector3(9, 10, 1);
        scale.Scale(transform.lossyScale);
        Gizmos.DrawCube(transform.position, scale);
        Gizmos.color = Color.green;
        for (int i = 0; i < 9; i++) {
            for (int j = 0; j < 10; j++) {
                // Column i runs from x=-4 to 4 and row j from y=4.5 down to -4.5, so i=0, j=0 is
                // the top-left cell.
                var pos = transform.position + new Vector3(-4 + i, 4.5f - j);
                Gizmos.DrawWireCube(pos, Vector3.one);
                Gizmos.DrawIcon(pos - new Vector3(0.25f, 0, 0), "TextGizmo/text_" + j + ".png");
                Gizmos.DrawIcon(pos, "TextGizmo/text_-.png");
                Gizmos.DrawIcon(pos + new Vector3(0.25f, 0, 0), "TextGizmo/text_" + i + ".png");
            }
        }
    }
}

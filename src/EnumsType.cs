/*
 * Checks four tile and item enums for clashing values when the scene starts. Start gathers the
 * integer value of every member of ItemType, CellCoverType, CellType and ItemCoverType into one
 * list and groups it. Any value that occurs more than once, whether across two enums or within
 * one, is reported in a submit-only dialog that shows the value as a character.
 */
using UnityEngine;
using System.Linq;

public class EnumsType : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	    var usings = new System.Collections.Generic.List<int>();

	    foreach (var value in System.Enum.GetValues(typeof(ItemType)))
	    {
	        usings.Add((int)System.Enum.Parse(typeof(ItemType), value.ToString()));
	    }

	    foreach (var value in System.Enum.GetValues(typeof(CellCoverType)))
	    {
	        usings.Add((int)System.Enum.Parse(typeof(CellCoverType), value.ToString()));
	    }

	    foreach (var value in System.Enum.GetValues(typeof(CellType)))
	    {
	        usings.Add((int)System.Enum.Parse(typeof(CellType), value.ToString()));
	    }

	    foreach (var value in System.Enum.GetValues(typeof(ItemCoverType)))
	    {
	        usings.Add((int)System.Enum.Parse(typeof(ItemCoverType), value.ToString()));
	    }

	    var duplicates = from x in usings
                group x by x
            into g
            where g.Count() > 1
            where g.Key != 32
            select g;

        //list duplicates
        foreach (var g in duplicates)
	    {
            PlatformDialog.Show("Найден дубликат символов в Enum - " + ((char)g.Key), PlatformDialog.Type.SubmitOnly, () => { });
        }
    }
}

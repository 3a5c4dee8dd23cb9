/*
 * An empty PropertyAttribute that serves only as a marker on serialized fields.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
    public ReadOnlyAttribute()
    {
    }
}

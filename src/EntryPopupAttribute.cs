/*
 * An empty marker attribute with no fields or behaviour of its own.
 */
using UnityEngine;

public class EntryPopupAttribute : PropertyAttribute
{
}

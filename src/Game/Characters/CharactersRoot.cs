/*
 * Empty marker component with no behaviour of its own.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Game.Characters
{
    public class CharactersRoot: MonoBehaviour
    {
    }
}

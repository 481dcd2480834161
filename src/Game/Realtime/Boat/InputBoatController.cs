/*
 * Base for boat input sources; Setup stores the callback that subclasses call with each movement
 * vector.
 */
using System;
using UnityEngine;

namespace VeldeFen.Highwater.Game.Realtime.Boat
{
    public abstract class InputBoatController : MonoBehaviour
    {

        protected Action<Vector2> onInput;
        public void Setup(Action<Vector2> onInput)
        {
            this.onInput = onInput;
        }
    }
}

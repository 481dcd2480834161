using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VeldeFen.Library.UI
{
    /// <summary>
    /// A list entry that reports navigation away from it with its index, so a MoveScrollRect can
    /// keep the next entry in view.
    /// </summary>
    public class ScrollMoveButton : MonoBehaviour, IMoveHandler
    {
        public event Action<int, Vector2> OnMove;

        private int index;

        public void SetIndex(int index)
        {
            this.index = index;
        }

        void IMoveHandler.OnMove(AxisEventData eventData)
        {
            var direction = eventData.moveDir switch
            {
                MoveDirection.Left => new Vector2(-1, 0),
                MoveDirection.Right => new Vector2(1, 0),
                MoveDirection.Up => new Vector2(0, 1),
                MoveDirection.Down => new Vector2(0, -1),
                _ => Vector2.zero
            };
            OnMove?.Invoke(index, direction);
        }
    }
}

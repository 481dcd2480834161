using System;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Library.UI
{
    /// <summary>
    /// A scroll list of equal rows that moves its content so the row focus moves to stays in view.
    /// A viewport no taller than one row is a sideways strip; any other scrolls vertically.
    /// </summary>
    public class MoveScrollRect : ScrollRect
    {
        private int childCount;
        private Vector2 childSize;
        private Vector2 parentSize;

        public void InitializeChildCount(int count)
        {
            childCount = count;
        }

        public void InitializeChildSize(Vector2 size)
        {
            childSize = size;
        }

        public void InitializeParentSize(Vector2 size)
        {
            parentSize = size;
        }

        /// <summary>
        /// Called when focus leaves row index in moveDirection; scrolls the least needed to show the next row.
        /// </summary>
        public void OnButtonSelected(int index, Vector2 moveDirection)
        {
            bool sideways = parentSize.y <= childSize.y;
            int target = Mathf.Clamp(index + (sideways ? Math.Sign(moveDirection.x) : -Math.Sign(moveDirection.y)), 0, Mathf.Max(0, childCount - 1));
            float size = sideways ? childSize.x : childSize.y;
            float view = sideways ? parentSize.x : parentSize.y;

            var position = content.anchoredPosition;
            float offset = sideways ? -position.x : position.y;
            offset = Mathf.Clamp(offset, (target + 1) * size - view, target * size);
            offset = Mathf.Clamp(offset, 0, Mathf.Max(0, childCount * size - view));
            if (sideways)
            {
                position.x = -offset;
            }
            else
            {
                position.y = offset;
            }

            content.anchoredPosition = position;
        }
    }
}

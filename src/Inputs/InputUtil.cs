/*
 * Converts a 2D move input into a world direction on the horizontal plane, relative to where the
 * camera faces.
 */
using UnityEngine;

namespace VeldeFen.Highwater.Inputs
{
    public static class InputUtil
    {
        public static Vector3 CalculateWorldMoveInput(Vector2 moveInput, Camera mainCamera)
        {
            // For input (1, 0), the result is the camera's flattened right vector. Diagonals add
            // both axes unscaled.
            return moveInput.x * GetMainCameraRight(mainCamera) + moveInput.y * GetMainCameraForward(mainCamera);
        }
        
        static Vector3 GetMainCameraForward(Camera mainCamera)
        {
            Vector3 myReturn = mainCamera.transform.forward;
            // Dropping y keeps camera pitch from tilting movement. When looking straight down,
            // Unity's normalized returns zero for the near-zero vector.
            myReturn.y = 0;
            return myReturn.normalized;
        }

        static Vector3 GetMainCameraRight(Camera mainCamera)
        {
            Vector3 myReturn = mainCamera.transform.right; 
            myReturn.y = 0;
            return myReturn.normalized;
        }
    }
}

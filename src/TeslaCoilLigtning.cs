/*
 * Show turns the particle transform toward the hit position before activating the object. Hide
 * deactivates it.
 */
using UnityEngine;

public class TeslaCoilLigtning : MonoBehaviour
{
    [SerializeField]
    private Transform tracker;
    [SerializeField]
    private Transform particle;
    public void Show(Vector3 hitPos)
    {
        particle.LookAt(hitPos);
        gameObject.SetActive(true);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

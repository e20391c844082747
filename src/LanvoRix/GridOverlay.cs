using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The layer drawn over a grid's cells; nothing draws here.
    /// </summary>
    public class GridOverlay : MonoBehaviour
    {
    }
}

using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Marks a tile whose cash profit icon keeps its own hidden state: GridTileIcon leaves the icon
    /// shown when the tile hides.
    /// </summary>
    public class CashProfitIcon : MonoBehaviour
    {
    }
}

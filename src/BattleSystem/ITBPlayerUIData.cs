/*
 * Player data read by the grid UI: the current action, the current unit (shifted by indexOffset,
 * default 0) and the visible nodes.
 */
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Units;
using System.Collections.Generic;

namespace VeldeFen.Highwater.BattleSystem
{
    public interface ITBPlayerUIData
    {
        TBPlayer.PlayerSelectedAction GetCurrentPlayerAction();
        IUnit GetCurrentUnit(int indexOffset = 0);
        List<Node> GetAllVisibleNodes();
    }
}

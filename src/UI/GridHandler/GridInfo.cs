/*
 * Turns a selected grid node into three localized strings (title, short and long) sent through
 * ShowInfo. A prop on the node takes priority, then the tile's buff, then the tile's
 * characteristics. shouldIgnoreNextInfo swallows one selection and clears itself.
 */
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Grid;
using VeldeFen.Highwater.BattleSystem.Props;
using VeldeFen.Library.Localization;
using System;

namespace VeldeFen.Highwater.UI.GridHandler
{
    public class GridInfo
    {
        public Action<string, string, string> ShowInfo { get; set; }
        /// <summary>
        /// Set from outside to skip exactly one OnNodeSelected call.
        /// </summary>
        public bool shouldIgnoreNextInfo;

        public void OnNodeSelected(Node node)
        {
            if (shouldIgnoreNextInfo)
            {
                shouldIgnoreNextInfo = false;
                return;
            }

            // GetActiveObject is tried first and ActivePropObject is the fallback. Only objects
            // that are Props count.
            var prop = node.GetActiveObject() as Prop;
            if (prop == null)
                prop = node.ActivePropObject as Prop;
            if (prop != null)
            {
                ShowPropInfo(prop);
                return;
            }

            BuffID buffId = node.GridTile.GetBuffID();
            if (buffId == BuffID.None)
            {
                ShowTileInfo(node);
                return;
            }

            // Buffs whose numeric value lies outside 9 to 17 inclusive send nothing, except
            // GridInHackerRange. A value of 8 sends nothing, while 9 or 17 shows buff text.
            if (((int)buffId < 9 || (int)buffId > 17)
                && buffId != BuffID.GridInHackerRange)
                return;

            ShowBuffInfo(buffId);
        }

        private void ShowPropInfo(Prop prop)
        {
            // The keys use the prop's name; for a prop named Crate they are prop_name_Crate,
            // prop_short_descriptionCrate and prop_description_Crate.
            string title = $"prop_name_{prop.name}";
            string shortDescription = $"prop_short_description{prop.name}";
            string longDescription = $"prop_description_{prop.name}";
            // All three strings are looked up even when ShowInfo is null, in which case nothing is
            // sent.
            ShowInfo?.Invoke(LocalizationManager.Instance.GetString(title), LocalizationManager.Instance.GetString(shortDescription), LocalizationManager.Instance.GetString(longDescription));
        }

        private void ShowBuffInfo(BuffID buffID)
        {
            // The keys come from the enum name plus a suffix, for example GridInHackerRange_title.
            var title = $"{buffID.ToString()}_title";
            var shortMessage = $"{buffID.ToString()}_short_message";
            var longMessage = $"{buffID.ToString()}_long_message";
            ShowInfo?.Invoke(LocalizationManager.Instance.GetString(title), LocalizationManager.Instance.GetString(shortMessage), LocalizationManager.Instance.GetString(longMessage));
        }

        private void ShowTileInfo(Node node)
        {
            string title;
            string shortMessage;
            string longMessage;

            TileCharacteristics tileCharacteristics = node.TileCharacteristics;
            TileLevel tileLevel = node.tileLevel;

            // Order matters here. Flooding counts only on sunken tiles, so a flooded tile at
            // another level falls through to the fire, destructible and normal checks. Fire
            // outranks destructible.
            if (tileCharacteristics.flooded && tileLevel == TileLevel.Sunken)
            {
                title = LocalizationManager.Instance.GetString("water_tile_title");
                shortMessage = LocalizationManager.Instance.GetString("water_tile_short_des");
                longMessage = LocalizationManager.Instance.GetString("water_tile_long_des");
            }
            else if (tileCharacteristics.onFire)
            {
                title = LocalizationManager.Instance.GetString("burning_tile_title");
                shortMessage = LocalizationManager.Instance.GetString("burning_tile_short_des");
                longMessage = LocalizationManager.Instance.GetString("burning_tile_long_des");
            }
            else if (!tileCharacteristics.unsafeTile && !tileCharacteristics.destroyedOnTraversal && tileCharacteristics.descructable)
            {
                title = LocalizationManager.Instance.GetString("destructable_tile_title");
                shortMessage = LocalizationManager.Instance.GetString("destructable_tile_short_des");
                longMessage = LocalizationManager.Instance.GetString("destructable_tile_long_des");
            }
            else
            {
                title = LocalizationManager.Instance.GetString("normal_tile_title");
                shortMessage = LocalizationManager.Instance.GetString("normal_tile_short_des");
                longMessage = LocalizationManager.Instance.GetString("normal_tile_long_des");
            }

            ShowInfo?.Invoke(title, shortMessage, longMessage);
        }
    }
}

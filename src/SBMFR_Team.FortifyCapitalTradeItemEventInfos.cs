/*
 * Event payloads for fortifying, placing a capital, trading cards and using an item are written as
 * one line of text of the form "Label:value,value,..." and read back from it. Export writes the
 * team's and tile's ID values. Import parses those integers and looks the objects up again through
 * SBMFR_Team.GET_Team and PrototypingAssets_Tile.GET_Tile, so those IDs must already resolve when
 * a string is imported. The label before the colon is discarded on import and never checked.
 */
using Godot;
using System;
using System.Linq;

public partial class SBMFR_Team : Godot.Node
{
    public partial struct EventInfo_Onfortify
    {
        public void importFromString(string _string)
        {
            // Only the text between the first and second colon is read. Its fields must come in
            // this order: start ID, target ID, troop count, then "True" or "False" for the warlord
            // flag.
            string info = _string.Split(":")[1];
            fortify_start_ID = int.Parse(info.Split(",")[0]);
            fortify_target_ID = int.Parse(info.Split(",")[1]);
            n_troops = int.Parse(info.Split(",")[2]);
            move_warlord = bool.Parse(info.Split(",")[3]);
        }
    }
    public struct EventInfo_OnplaceCapital
    {
        public SBMFR_Team Team;
        public SBMFR_Tile Tile;

        public string human_log_string{
            get{
                return $"Team {Team.team_ID.value} placed a capital onto '{Tile.tile_name.value}'";
            }
        }

        public string exportToString()
        {
            return $"PlaceCapitalEvent:{Team.team_ID.value},{Tile.ID.value}";
        }

        public void importFromString(string _string)
        {
            string info = _string.Split(":")[1];
            Team = SBMFR_Team.GET_Team(int.Parse(info.Split(",")[0]));
            // The looked-up tile is cast to SBMFR_Tile, so a tile of another type throws
            // InvalidCastException.
            Tile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(int.Parse(info.Split(",")[1]));
        }
    }
    public struct EventInfo_OntradeInCards
    {
        public SBMFR_Team Team;
        public int[] card_IDs;
        public string trade_mode;

        public string human_log_string{
            get{
                return $"Team {Team.team_ID.value} just traded IDs = {String.Join(",",card_IDs)}";
            }
        }

        public string exportToString()
        {
            // Card IDs follow the team and the mode, so team 3 trading cards 7 and 9 in mode "set"
            // gives "TradeEvent:3,set,7,9". A comma inside trade_mode would shift every later
            // field.
            string _string = $"TradeEvent:{Team.team_ID.value},{trade_mode}";
            foreach(int ID in card_IDs)
                _string += $",{ID}";
            return _string;
        }

        public void importFromString(string _string)
        {
            string info = _string.Split(":")[1];
            int Team_ID = int.Parse(info.Split(",")[0]);
            string trade_mode = info.Split(",")[1];

            Team = SBMFR_Team.GET_Team(Team_ID);
            this.trade_mode = trade_mode;
            // Skip(2) drops the team and mode fields. With no cards the result is an empty array.
            card_IDs = info.Split(",").Skip(2).Select(x => int.Parse(x)).ToArray();
        }
    }
    public struct EventInfo_OnuseItem
    {
        public SBMFR_Team Team;
        public SBMFR_Tile Tile;
        public string item_type;

        public string human_log_string{
            get{
                return $"Team {Team.team_ID.value} just used {item_type} on Tile {Tile.ID.value}";
            }
        }

        public string exportToString()
        {
            return $"UseItemEvent:{Team.team_ID.value},{Tile.ID.value},{item_type}";
        }

        public void importFromString(string _string)
        {
            string info = _string.Split(":")[1];
            Team = SBMFR_Team.GET_Team(int.Parse(info.Split(",")[0]));
            Tile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(int.Parse(info.Split(",")[1]));
            // Only text up to the next comma is kept, so item_type must not contain commas.
            item_type = info.Split(",")[2];
        }
    }
}

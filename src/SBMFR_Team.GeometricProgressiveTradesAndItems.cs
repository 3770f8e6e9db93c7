/*
 * Lets a team trade in cards under geometric or progressive rules and spend purchased items on map
 * tiles. Both trade methods run the same checks in the same order: the rule toggle, card validity
 * through isValidTrade, then the turn state, before calling tradeInCards with the matching mode.
 * Item use goes through TRY_useItem, which asks canUseItem and then calls useItem to apply the
 * effect, consume the item, extend the turn and chess clock, and raise events. Events that arrive
 * from the multiplayer bridge are rebuilt from a string and raised through OnuseItem only.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_Team : Node
{
    /// <summary>
    /// Returns false with a log message at the first failed check; true means only that
    /// tradeInCards was called.
    /// </summary>
    public bool TRY_tradeGeometric(int[] _card_IDs) {
        string card_IDs_string = string.Join<int>(",", _card_IDs);
        GlobalFunctions.print("trying to trade (geometric) _card_IDs = " + card_IDs_string, this);

        if(!this.allow_geometric_trade_in.value) {
            GlobalFunctions.print("this.allow_geometric_trade_in.value == false", this);
            return false;
        }

        if(!isValidTrade(_card_IDs)) {
            GlobalFunctions.print("invalid trade _card_IDs = " + _card_IDs.ToString(), this);
            return false;
        }

        string turn_state = (string)this.current_turn_state;
        // Trading is allowed only in the forced trade-in or the deploy turn state; any other state
        // rejects the trade.
        if(turn_state != turn_state_force_trade_in && turn_state != turn_state_deploy) {
            GlobalFunctions.print("not in the correct turn state to trade...", this);
            return false;
        }

        this.tradeInCards(_card_IDs, trade_mode_geometric);
        return true;
    }

    /// <summary>
    /// This functions takes in the players selected card IDs and tries to trade them in.
    /// </summary>
    public bool TRY_tradeProgressive(int[] _card_IDs) {
        string card_IDs_string = string.Join<int>(",", _card_IDs);
        GlobalFunctions.print("trying to trade (progressive) _card_IDs = " + card_IDs_string, this);

        if(!this.allow_progressive_trade_in.value) {
            GlobalFunctions.print("allow_progressive_trade_in.value == false", this);
            return false;
        }
        
        if(!isValidTrade(_card_IDs)) {
            GlobalFunctions.print("invalid trade _card_IDs = " + _card_IDs.ToString(), this);
            return false;
        }

        // Same turn-state gate as the geometric trade, but it compares the state's value directly.
        if(this.current_turn_state.value != turn_state_force_trade_in && this.current_turn_state.value != turn_state_deploy) {
            GlobalFunctions.print("incorrect turn state to trade", this);
            return false;
        }

        this.tradeInCards(_card_IDs, trade_mode_progressive);
        return true;
    }

    /// <summary>
    /// Checks run in a fixed order: capitals setup complete, item owned, team not defeated, own
    /// turn, then per-item tile rules. An item type with no branch below (nuke, for example) passes
    /// once the general checks pass.
    /// </summary>
    public bool canUseItem(SBMFR_Tile _Tile, string _item_type) {
        if (!SBMFR_MainGameVariables.instance.capitals_mode_setup_complete.value) {
            if (debugging) {
                GlobalFunctions.print("capital mode setup is incomplete... returning false", this);
            }

            return false;
        }

        if (!this.purchased_items.Contains(_item_type)) {
            return false;
        }

        if(this.is_defeated.value) {
            if(debugging) {
                GlobalFunctions.print("I have been defeated... returning false", this);
            }

            return false;
        }

        if(!this.is_my_turn.value) {
            if (debugging) {
                GlobalFunctions.print("not my turn... returning false", this);
            }

            return false;
        }

        // Computed once and reused by the landmine, blizzard bomb and capital branches.
        bool do_I_own_this_tile = (_Tile.my_Team == this);
        bool does_my_ally_own_this_tile = this.isAlly(_Tile.my_Team);

        if(_item_type == SBMFR.item_type_landmine && (!do_I_own_this_tile) && (!does_my_ally_own_this_tile)) {
            if(debugging) {
                GlobalFunctions.print("can only place landmine onto my tiles or ally tiles", this);
            }

            return false;
        } else if(_item_type == SBMFR.item_type_airstrike) {
            // The target is valid if any owned tile passes canAttack with these arguments; the
            // method returns true at once.
            foreach(var myTile in this.my_Tiles) {
                if(this.canAttack(myTile, _Tile, 1, true, true)) {
                    return true;
                }
            }

            // Also reached when my_Tiles is empty, so a team with no tiles cannot airstrike.
            return false;
        } else if(_item_type == SBMFR.item_type_stable_portal_gun && _Tile.has_stable_portal.value) {
            return false;
        } else if (_item_type == SBMFR.item_type_blizard_bomb) {
            // A blizzard bomb needs three things: a tile the current graph lets become a blizzard,
            // no existing blizzard, and ownership by this team or an ally.
            if(!SBMFR_Blizards.canBecomeBlizard(SBMFR_Map.instance.current_graph, _Tile.ID.value)) {
                if (debugging) {
                    GlobalFunctions.print("tile with id = " + _Tile.ID.value.ToString() + " cant become a blizard?", this);
                }

                return false;
            }

            if (_Tile.has_blizard.value) {
                if (debugging) {
                    GlobalFunctions.print("Tile already has a blizard... returning false", this);
                }

                return false;
            }

            if ((!do_I_own_this_tile) && !(does_my_ally_own_this_tile)) {
                if (debugging) {
                    GlobalFunctions.print("can only use a blizard bomb on my tile or an ally tile", this);
                }

                return false;
            }
        } else if (_item_type == SBMFR.item_type_capital) {
            if (_Tile.has_capital.value) {
                if (debugging) {
                    GlobalFunctions.print("Tile already has a capital... returning false", this);
                }

                return false;
            }

            if ((!do_I_own_this_tile) && !(does_my_ally_own_this_tile)) {
                if (debugging) {
                    GlobalFunctions.print("capital can only be used on ally tiles or my tiles", this);
                }

                return false;
            }
        } else if (_item_type == SBMFR.item_type_mercenary && _Tile.my_Team != null) {
            if (debugging) {
                GlobalFunctions.print("mercenary can only be used on neutral tiles", this);
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// The bridge event is raised only when server code runs; OnuseItem is raised for every local
    /// use and every bridged event.
    /// </summary>
    public static event Action<EventInfo_OnuseItem> OnuseItem_MultiplayerBridge;
    public static event Action<EventInfo_OnuseItem> OnuseItem;

    /// <summary>
    /// canUseItem is the only gate here, because useItem itself does no checks.
    /// </summary>
    public bool TRY_useItem(SBMFR_Tile _Tile, string _item_type) {
        if (!canUseItem(_Tile, _item_type)) {
            if (debugging) {
                GlobalFunctions.print("this.canUseItem returned false... returning false", this);
            }

            return false;
        }

        useItem(_Tile, _item_type);
        return true;
    }

    /// <summary>
    /// Raises only OnuseItem, so the bridge event is not raised again and the battle log is not
    /// called on this path.
    /// </summary>
    public static void invokeOnuseItemFromMultiplayerBridge(string _event_string) {
        EventInfo_OnuseItem event_info = new EventInfo_OnuseItem();
        event_info.importFromString(_event_string);
        OnuseItem?.Invoke(event_info);
    }

    void useItem(SBMFR_Tile _Tile, string _item_type) {
        if(this.debugging) {
            GlobalFunctions.print($"using a {_item_type} on the tile with id = {_Tile.ID.value}", this);
        }

        if(_item_type == SBMFR.item_type_nuke) {
            int n_troops_to_kill = 0;

            // The percentage depends on whether the target holds a capital. For example, 25 troops
            // at 50 percent gives 12.5, and Math.Round rounds halves to even, so 12 die.
            if(_Tile.has_capital) {
                n_troops_to_kill = (int)Math.Round(_Tile.n_troops.value * (float)nuke_kill_percentage_on_capital / 100.0f);
            }  else {
                n_troops_to_kill = (int)Math.Round(_Tile.n_troops.value * (float)nuke_kill_percentage_non_capital / 100.0f);
            }

            // The hydrogen bomb overrides the percentage: it kills every troop on the target and
            // sets each connected neighbour to zero troops, whoever owns it.
            if(this.purchased_technologies.Contains(SBMFR.technology_hydrogen_bomb)) {
                n_troops_to_kill = _Tile.n_troops.value;
                foreach(var neighbour in _Tile.graph_connections) {
                    neighbour.n_troops.value = 0;
                }
            }

            _Tile.n_troops.value -= n_troops_to_kill;
        } else if(_item_type == SBMFR.item_type_landmine) {
            // A landmine only records the tile ID in this team's list; no tile field changes here.
            this.landmine_IDs.Add(_Tile.ID.value);
        } else if(_item_type == SBMFR.item_type_airstrike) {
            // Clamped at zero: 3 troops hit by 5 damage leaves 0, not -2.
            _Tile.n_troops.value = Math.Max(0, _Tile.n_troops.value - this.airstrike_damage);
        } else if (_item_type == SBMFR.item_type_stable_portal_gun) {
            SBMFR_StablePortalsManager.instance.addStablePortal(_Tile);
        } else if(_item_type == SBMFR.item_type_blizard_bomb) {
            SBMFR_BlizardsManager.instance.addBlizard(_Tile);
        } else if(_item_type == SBMFR.item_type_capital) {
            _Tile.has_capital.value = true;
        } else if(_item_type == SBMFR.item_type_mercenary) {
            // Adds troops to the tile; ownership is not changed here.
            _Tile.n_troops.value += this.mercenary_troop_value;
        } else {
            GlobalFunctions.printError("unimplemented item type...", this);
        }

        

        // Each use consumes one purchased copy of the item.
        if (this.purchased_items.Contains(_item_type)) {
            this.purchased_items.Remove(_item_type);
        } else {
            GlobalFunctions.printWarning("why did this happen?", this);
        }


        // The turn end time and the chess clock grow by the same increment, so using an item gives
        // time back.
        this.end_turn_timestamp.value += this.useItem_increment.value;
        this.remaining_chess_clock_seconds.value += this.useItem_increment.value;

        EventInfo_OnuseItem _EventInfo = new EventInfo_OnuseItem();
        _EventInfo.Team = this;
        _EventInfo.Tile = _Tile;
        _EventInfo.item_type = _item_type;

        // Forwarded to the multiplayer bridge only on the server side.
        if(PrototypingAssets.run_server_code.value) {
            OnuseItem_MultiplayerBridge?.Invoke(_EventInfo);
        }

        // The battle log is notified directly, before any OnuseItem subscribers run.
        if(SBMFR_BattleLog.instance != null) {
            SBMFR_BattleLog.instance.EventReceiver_OnuseItem(_EventInfo);
        }
        OnuseItem?.Invoke(_EventInfo);
    }
}

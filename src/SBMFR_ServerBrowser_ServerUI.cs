/*
 * Server browser entry whose join handler starts a multiplayer client with the address held in
 * ip_address, logging the press only when debugging is set.
 */
using Godot;


public partial class SBMFR_ServerBrowser_ServerUI : Node2D
{
	[Export]
	private bool debugging = false;
	[Export]
	public ObservableBool game_started;
	[Export]
	public ObservableInt n_players;

	[Export]
	public ObservableString ip_address;
	[Export]
	public ObservableBool is_official_server;



	public void EventReceiver_OnJoinButtonPressed()
	{
		if (debugging)
			GlobalFunctions.print("join button pressed", this);

		MultiplayerBridge_Godot.startClient(ip_address.value, 12345);
	}

}

/*
 * Keeps a per-device account by storing a secret key in a text file in the Godot user data
 * directory and sending it in the Authorization header of requests to the SBMFR_Website endpoints.
 * On _Ready, a non-dedicated-server instance creates a user when no key is stored, and otherwise
 * asks the server for the key's username and creates a user if that comes back empty. Creating a
 * user fetches a server-proposed name, posts it, and saves the response body as the new key; a
 * successful delete overwrites the key file with an empty string. Every request uses its own
 * HttpClient, and client_secret_key rereads the file on each access.
 */
using Godot;
using System.Threading.Tasks;
using System;
using System.Net.Http;
using System.Text;
using System.IO;

public partial class SBMFR_AccountSystem : Node
{
    /// <summary>
    /// Set in _EnterTree, so it holds the most recently entered instance and other nodes reach the
    /// account system through it.
    /// </summary>
    public static SBMFR_AccountSystem instance { get; private set; }

    [Export] ObservableBool PRIVATE_root_state;
    [Export] LineEdit create_user_username_LineEdit;
    [Export] Label current_username_Label;

    string client_secret_key_path { get => Path.Join(OS.GetUserDataDir(), "client_secret_key.txt"); }
    public string client_secret_key 
    { get {
            if (File.Exists(client_secret_key_path))
            {
                string _output = File.ReadAllText(client_secret_key_path);
                // Strips every newline so a key file ending in a line break still yields the saved
                // key; a missing file yields an empty string, which _Ready treats as having no
                // account.
                while (_output.Contains("\n"))
                {
                    _output = _output.Replace("\n", "");
                }
                return _output;
            }
            else
            {
                return "";
            }
        }
    }

    void saveSecretKey(string _secret_key)
    {
        // Overwrites the whole file; deleteUser passes an empty string, after which the getter
        // reports no key.
        File.WriteAllText(client_secret_key_path, _secret_key);
    }

    public override void _EnterTree()
    {
        base._EnterTree();
        instance = this;
    }

    public override void _Ready()
    {
        base._Ready();
        // Dedicated servers skip account setup and make no requests.
        if (PrototypingAssets.is_dedicated_server) { return; }
        
        if (client_secret_key == "")
        {
            createUser();
        }
        else
        {
            deletedUserCheck();
        }
    }

    public async void deletedUserCheck()
    {
        // An empty username reply for the stored key is taken as a missing account, so a new user
        // with a server-chosen name replaces the key.
        if (await GET_username() == "")
        {
            createUser();
        }
    }

    public void enableUI() { PRIVATE_root_state.value = true; }

    public void disableUI() { PRIVATE_root_state.value = false; }

    public void EventReceiver_OnreturnToMainMenuButtonPressed()
    {
        disableUI();
        SBMFR_MainMenu.instance.enable();
    }

    public void EventReceiver_OnOpenMyWebPageButtonPressed()
    {
        openMyWebPage();
    }

    async void openMyWebPage()
    {
        string _username = await GET_username();
        // The page URL is the base user URL followed directly by the username as the server
        // returned it.
        OS.ShellOpen(SBMFR_Website.get_user_url + _username);
    }
    
    async Task<string> GET_username()
    {
        using var client = new HttpClient();

        // TryAddWithoutValidation sends the raw key as the Authorization value, skipping header
        // format checks.
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", client_secret_key);
        return await (await client.GetAsync(SBMFR_Website.get_username_from_secret_key_url)).Content.ReadAsStringAsync();
    }


    public async Task<int> GET_avatar_index()
    {
        using var client = new HttpClient();
        // Only the username lookup carries the key; the avatar request itself has no Authorization
        // header. int.Parse throws FormatException if the body is not an integer.
        string _avatar_index = await (await client.GetAsync(SBMFR_Website.get_avatar_index_url + await GET_username())).Content.ReadAsStringAsync();
        return int.Parse(_avatar_index);
    }

    public async void SET_avatar_index(int _new_value)
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", client_secret_key);
        // The value travels as plain decimal text, so 3 is sent as "3".
        using var body = new StringContent(_new_value.ToString(), Encoding.UTF8, "text/plain");
        try
        {
            // The response status is ignored; only HttpRequestException is caught and logged.
            _ = await client.PostAsync(SBMFR_Website.set_avatar_index_url, body);
        }
        catch (HttpRequestException e)
        {
            GD.PrintErr("network error setting my avatar_index: " + e.Message);
        }
        return;
    }

    public void EventReceiver_OncreateValidationKeyButtonPressed()
    {
        createValidationKey();
    }

    public void EventReceiver_OnrefreshUIButtonPressed()
    {
        refreshUI();
    }

    public async void EventReceiver_OncreateUserButtonPressed()
    {
        // createUser is awaited, so refreshUI reads the new key and shows the new username.
        await createUser(create_user_username_LineEdit.Text);
        refreshUI();
    }

    public void EventReceiver_OndeleteUserButtonPressed()
    {
        deleteUser();
    }

    public async Task<bool> deleteUser()
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", client_secret_key);
        using var body = new StringContent("", Encoding.UTF8, "text/plain");

        // Only a success status clears the local key; on failure the stored key is kept and false
        // is returned.
        var response = await client.PostAsync(SBMFR_Website.delete_user_url, body);
        bool _success = response.IsSuccessStatusCode;

        if (_success)
        {
            saveSecretKey("");
            return true; 
        }
        else
        {
            return false;
        }
    }


    public async void refreshUI()
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", client_secret_key);
        // Same request as GET_username, with the body written straight into the label, so an empty
        // reply shows as blank text.
        current_username_Label.Text = await (await client.GetAsync(SBMFR_Website.get_username_from_secret_key_url)).Content.ReadAsStringAsync();
    }

    public void EventReceiver_OnSelectAvatarButtonPressed()
    {
        // Hides this panel before showing the avatar selection panel.
        PRIVATE_root_state.value = false;
        SBMFR_AccountSystem_AvatarSelectionUI.instance.enableUI();
        return;
    }

    public async Task<String> createValidationKey()
    {
        using var client = new HttpClient();
        // The key goes in the body rather than a header; the result is the server body on success
        // and an empty string on a network error or non-success status.
        string _secret_key = client_secret_key;
        using var body =
            new StringContent(_secret_key, Encoding.UTF8, "text/plain");
        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(SBMFR_Website.create_validation_key_url, body);
        }
        catch (HttpRequestException e)
        {
            GD.PrintErr("createValidationKey network error: " + e.Message);
            return "";
        }

        string content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            GD.PrintErr($"createValidationKey failed ({(int)response.StatusCode}): {content}");
            return "";
        }

        GD.Print("createValidationKey success: " + content);
        return content;
    }

    public async void createUser()
    {
        using var client = new HttpClient();

        // The server proposes the username that is then registered.
        var response = await client.GetAsync(SBMFR_Website.get_new_username_url);
        string _content = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            // The overload's task is not awaited, so this method finishes before the key is saved.
            createUser(_content);
            return;
        }
        else
        {
            GlobalFunctions.print("error trying to get a new username?", this);
            return;
        }
    }

    public async Task<bool> createUser(string _desired_username)
    {
        using var client = new HttpClient();

        using var body =
            new StringContent(_desired_username, Encoding.UTF8, "text/plain");

        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(SBMFR_Website.create_user_url, body);
        }
        catch (HttpRequestException e)
        {
            GD.PrintErr("createUser network error: " + e.Message);
            return false;
        }

        string content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            GD.PrintErr($"createUser failed ({(int)response.StatusCode}): {content}");
            return false;
        }

        GD.Print("createUser success");
        // The response body becomes the stored key, replacing any earlier one.
        saveSecretKey(content);
        return true;
    }
}

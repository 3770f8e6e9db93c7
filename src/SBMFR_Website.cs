/*
 * Builds the web service endpoint addresses as static properties. Each one appends a fixed path to
 * root_url. root_url is read from the environment on every access, so each read reflects the
 * variable's current value or falls back to the default.
 */
using Godot;

public partial class SBMFR_Website : Node 
{
    // STATIC INSTANCES: URL(s)
    // The setting SBMFR_WEBSITE_ROOT_URL (an environment variable) moves the service, e.g. to the stand-in on this machine.
    public static string root_url{ get{ return System.Environment.GetEnvironmentVariable("SBMFR_WEBSITE_ROOT_URL") ?? "https://game-service.example/"; } }
    /// <summary>
    /// Joining is plain concatenation, so root_url must end with '/' as the default does; this path
    /// and a few others also end in '/', unlike the rest.
    /// </summary>
    public static string get_user_url{ get{ return root_url + "GET_User/";} }
    public static string get_username_from_secret_key_url{ get{ return root_url + "getUsernameFromSecretKey"; } }
    public static string create_user_url{ get{ return root_url + "createUser";} }
    public static string create_validation_key_url{ get{ return root_url + "createValidationKey";} }
    public static string get_new_username_url{ get{ return root_url + "getNewUsername"; } }
    public static string ping_url{ get{ return root_url + "ServerPing";} }
    public static string validate_user_url{ get{ return root_url + "validateUser";}}
    public static string all_servers_url{ get{ return root_url + "GET_AllServers"; }}
    public static string official_servers_url{ get{ return root_url + "GET_OfficialServers";}}
    public static string battle_log_upload_url{ get{ return root_url + "uploadBattleLogRaw";} }
    public static string battle_log_request_url{ get{ return root_url + "GET_BattleLogRaw/";} }
    public static string get_avatar_index_url{ get{ return root_url + "GET_avatar_index/";} }
    public static string set_avatar_index_url{ get{ return root_url + "SET_avatar_index"; } }
    public static string delete_user_url{ get{ return root_url + "deleteUser"; }}
}

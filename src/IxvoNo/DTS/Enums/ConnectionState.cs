namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// A comparison by value orders these states by their numbers, and the aliases sort with the
    /// state they share a value with.
    /// </summary>
    public enum ConnectionState : byte
    {
        Offline = 10,
        Connecting = 20,
        Initializing = 30,
        Guest = 40,
        Online = 50,

        // the spellings that the connector and the messages use for the same states
        None = Offline,
        ConnectionInitiated = Connecting,
        TcpConnected = Initializing,
        DatabaseSelected = Guest,
        DATABASE_SELECTED = Guest,
        ServerSelected = Guest,
        PreLogin = Guest,
        CONNECTED = Guest,
        CONNECTED_TO_TEAM = Guest,
        New = Online,
        Authenticated = Online,
        AUTHORISED = Online,
        LOGGED = Online,
        LoggedIn = Online,
        CONNECTED_TO_GLOBAL = Online,

        // the spellings that the windows and the legacy forms use
        Lost = Offline,
        Establishing = Connecting,
        Establishing2FA = Initializing,
        Minimal = Online,
        NoAuth = Guest,
        Connected = Guest,
        ConnectionEstablished = Guest,
        Established = Guest,
        Busy = Connecting,
        ConnectingPingingServer = Guest, // SignUpSignIn's minimum, as LoginFull's Connected
        RunTestConnection = Initializing,
        Authorized = Online,
        ConnectedWithAuth = Online,
        Stable = Online,
        GettingInformation = Online,

        // states the forms tell apart that the connector does not reach
        ClientOutdated = 5,
        Refresh = 11,
        UnExpectedDisconnect = 12,
        ReadyUnauthentificated = 13, // SignUp closes on it: not the signed-out state in which it signs up
    }
}

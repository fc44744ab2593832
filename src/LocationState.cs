/// <summary>
/// Location states: waiting for feed or a pirate, idle, pirate-claimed, and interacting.
/// </summary>
public enum LocationState
{
    WaitForFeed,
    WaitForPirate,
    Idle,
    PirateClaimed,
    Interacting
}

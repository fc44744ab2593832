/// <summary>
/// Player operation modes: none, build, repair or demolish.
/// </summary>
public enum OperationMode
{
    None,
    Build,
    Repair,
    Demolish
}

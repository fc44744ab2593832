/// <summary>
/// Defines three distinct values, StorageBox, Building and Facility, for classifying storage.
/// </summary>
public enum StorageType
{
    StorageBox,
    Building,
    Facility,
}

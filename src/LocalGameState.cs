using System;

/// <summary>
/// Encapsulates some bits of local game state used in Cloud Saving flow.
/// </summary>
public class LocalGameState
{
    public Version LocalGameVersion { get; private set; }
    public string LocalSaveStateGuid { get; private set; }
    public string InstallGuid { get; private set; }
    public bool IsNewInstall { get; private set; }

    /// <summary>
    /// Values are stored as given without checks, and the private setters mean nothing else here
    /// changes them afterwards.
    /// </summary>
    public LocalGameState(Version localGameVersion, string localSaveStateGuid, string installGuid, bool isNewInstall)
    {
        this.LocalGameVersion = localGameVersion;
        this.LocalSaveStateGuid = localSaveStateGuid;
        this.InstallGuid = installGuid;
        this.IsNewInstall = isNewInstall;
    }
}

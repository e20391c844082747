using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

/// <summary>
/// A basic interface for dealing with cloud saving in the game.
/// </summary>
public interface ICloudStorage
{
    /// <summary>
    /// A bool indicating whether or not this cloud storage service was successfully authenticated.
    /// </summary>
    bool Authenticated { get; }

    /// <summary>
    /// Initializes the cloud storage.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Authenticates with the cloud service - e.g. is the user logged in to their Google/Apple/etc. account.
    /// Outputs a bool indicating whether or not the authentication succeeded.
    /// </summary>
    void Authenticate(Action<bool> onCompleted);

    /// <summary>
    /// Loads from the cloud data saved on the service.
    /// </summary>
    void LoadFromCloud(Action<byte[]> onCompleted);

    /// <summary>
    /// Saves the specified data to the cloud service.
    /// </summary>
    void SaveToCloud(byte[] data);
}

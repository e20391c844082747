/*
 * Holds a cloud save: the save dictionary, its identifiers, player level and game version, all set
 * by the constructor and read-only outside the class.
 */
using System;
using System.Collections.Generic;

public class CloudGameState
{
	public Dictionary<string, object> SaveGame
	{
		get; 
		private set;
	}

	public string SaveGuid
	{
		get;
		private set;
	}

	public string InstallGuid
	{
		get; 
		private set;
	}

	public string SaveStateGuid
	{
		get;
		private set;
	}

	public int PlayerLevel
	{
		get; 
		private set;
	}

	public Version GameVersion
	{
		get; 
		private set;
	}

	public CloudGameState(Dictionary<string, object> gameDict, string saveGuid, string saveStateGuid, string installGuid, int playerLevel, Version gameVersion)
	{
		// Kept by reference, so the caller's later edits show through.
		SaveGame = gameDict;
		SaveGuid = saveGuid;
		SaveStateGuid = saveStateGuid;
		InstallGuid = installGuid;
		PlayerLevel = playerLevel;
		GameVersion = gameVersion;
	}
}

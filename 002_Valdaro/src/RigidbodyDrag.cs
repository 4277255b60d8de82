/*
 * Declares three serializable enums: an axis, a data kind and a repeat mode.
 */
using UnityEngine;

[System.Serializable]
public enum MegaCacheAxis
{
	X,
	Y,
	Z,
}

[System.Serializable]
public enum MegaCacheData
{
	Mesh,
	File,
	Image,
}

[System.Serializable]
public enum MegaCacheRepeatMode
{
	Loop,
	Clamp,
	PingPong,
}

using System;
using UnityEngine;

namespace ValheimMods.Shared;

/// <summary>
/// Counts a per-frame method's failures: the first is logged, and after
/// MaxErrors the owner is turned off and the player is told.
/// </summary>
internal sealed class FrameGuard(Behaviour owner, string feature)
{
    /// <summary>
    /// With 10, the first failure is logged, failures 2 to 9 are silent, and the tenth turns the
    /// owner off.
    /// </summary>
    private const int MaxErrors = 10;

    private readonly Behaviour m_owner = owner;
    private readonly string m_feature = feature;

    private int m_errors;

    public void Report(Exception e)
    {
        m_errors++;
        if (m_errors == 1)
        {
            ModInfo.Log.LogError($"Error in {m_feature}: {e}");
        }

        // From the tenth failure on, every further report disables the owner again and repeats the
        // notice.
        if (m_errors < MaxErrors)
        {
            return;
        }

        m_owner.enabled = false;
        string message = $"{ModInfo.Name}: {m_feature} kept failing and is off until the game restarts. Details are in BepInEx/LogOutput.log.";
        ModInfo.Log.LogError(message);
        PlayerNotice.Show(message);
    }
}

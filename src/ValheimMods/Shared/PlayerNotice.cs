using System.Collections.Generic;
using UnityEngine;

namespace ValheimMods.Shared;

/// <summary>
/// A message on the game's screen and in its console for problems that would
/// otherwise only be found by reading the log.
///
/// Messages wait until there's a local player and a message HUD to show them.
/// </summary>
internal sealed class PlayerNotice : MonoBehaviour
{
    private static PlayerNotice? s_instance;

    public static void Show(string message)
    {
        // The holder is made on first use and kept across scene loads so pending messages survive
        // them.
        if (!s_instance)
        {
            var holder = new GameObject(ModInfo.Name + ".PlayerNotice");
            DontDestroyOnLoad(holder);
            s_instance = holder.AddComponent<PlayerNotice>();
        }

        s_instance.m_pending.Add(message);
    }

    private readonly List<string> m_pending = [];

    private void Update()
    {
        // Messages stay queued until a local player and the message HUD exist.
        if (m_pending.Count == 0 || !Player.m_localPlayer || !MessageHud.instance)
        {
            return;
        }

        try
        {
            foreach (string message in m_pending)
            {
                Send(message);
            }
        }
        catch (System.Exception e)
        {
            // the main log has it already
            ModInfo.Log.LogWarning("Couldn't show a message in game: " + e.Message);
        }

        // The list is cleared even after a failure, so a message that throws is not retried every
        // frame.
        m_pending.Clear();
    }

    private static void Send(string message)
    {
        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, message);
        if (Console.instance)
        {
            Console.instance.Print(message);
        }
    }
}

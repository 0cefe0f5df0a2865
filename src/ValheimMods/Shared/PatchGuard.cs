using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace ValheimMods.Shared;

internal static class PatchGuard
{
    /// <summary>
    /// For a Harmony finalizer: a failure here otherwise stops whatever called the
    /// patched method. Only failures that originate in this mod are swallowed;
    /// any other exception is passed on unchanged.
    /// </summary>
    public static Exception? Contain(Exception? exception, string feature)
    {
        // Exceptions without a frame from this assembly are returned, so the game still sees them.
        if (exception == null || !FromThisMod(exception))
        {
            return exception;
        }

        // only the first failure of each feature is logged and shown
        if (s_reported.Add(feature))
        {
            ModInfo.Log.LogError($"Error in {feature} (further errors there aren't logged): {exception}");
            PlayerNotice.Show(
                $"{ModInfo.Name}: {feature} hit an error and may not work until the game restarts. " +
                "Details are in BepInEx/LogOutput.log.");
        }

        // Returning null tells Harmony that the exception was handled.
        return null;
    }

    private static bool FromThisMod(Exception exception)
    {
        Assembly own = typeof(PatchGuard).Assembly;

        // the failure may be wrapped in other exceptions
        for (Exception? e = exception; e != null; e = e.InnerException)
        {
            // Without file info; only the methods are compared. A trace with no frames gives an
            // empty array.
            foreach (StackFrame frame in new StackTrace(e, false).GetFrames() ?? [])
            {
                if (frame.GetMethod()?.DeclaringType?.Assembly == own)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lasts the whole session, so a feature is reported once until the game restarts.
    /// </summary>
    private static readonly HashSet<string> s_reported = [];
}

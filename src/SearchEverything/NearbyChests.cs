using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SearchEverything
{
    // Registers containers when they are created instead of scanning the scene every frame.
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class ContainerAwakePatch
    {
        private static void Postfix(Container __instance) => NearbyChests.Register(__instance);
    }

    internal static class NearbyChests
    {
        private static readonly List<Container> s_all = new();

        // Whether each chest was built by a player, cached per chest.
        private static readonly Dictionary<Container, bool> s_built = new();

        public static Vector3 Origin { get; private set; }

        // Distance from the player within which the world is sure to be loaded.
        public static float LoadedRadius { get; private set; }

        public static readonly List<(Container chest, float distance)> Found = new();

        // The last simulation distance and the radius computed for it.
        private static SimulationDistance s_radiusFor;
        private static float s_radius;

        public static void Register(Container container)
        {
            // Containers without an inventory at creation are never registered.
            if (container && container!.GetInventory() != null) s_all.Add(container);
        }

        public static void Scan()
        {
            Found.Clear();
            Prune();

            var player = Player.m_localPlayer;
            if (!player || !ZNet.instance) return;

            LoadedRadius = GuaranteedLoadedRadius(ZNet.instance.GetSyncedSimulationDistance());

            var mainCamera = Utils.GetMainCamera();
            // Distances are taken from the camera when there is one, so they agree with the marker
            // labels.
            Origin = mainCamera ? mainCamera!.transform.position : player.transform.position;
            var range = Settings.Range.Value;
            var playerId = player.GetPlayerID();
            foreach (var chest in s_all)
            {
                if (!chest.isActiveAndEnabled || !IsPlayerBuilt(chest)) continue;
                // Carts and ships only count when the setting allows it.
                if (!Settings.CartsAndShips.Value &&
                    (chest.m_wagon || chest.GetComponentInParent<Ship>())) continue;
                var nview = chest.m_nview;
                if (!nview || !nview!.IsValid()) continue;
                var distance = Vector3.Distance(Origin, chest.transform.position);
                if (distance > range) continue;
                // Chest access comes before the ward check; both must pass.
                if (!chest.CheckAccess(playerId)) continue;
                // Chests under a ward the player may not open are skipped.
                if (chest.m_checkGuardStone &&
                    !PrivateArea.CheckAccess(chest.transform.position, 0f, false, false)) continue;
                Found.Add((chest, distance));
            }
            // Nearest first.
            Found.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        // Forgets chests that have been destroyed.
        private static void Prune()
        {
            // The dictionary is only swept when the list lost something, keeping the usual scan
            // cheap.
            if (s_all.RemoveAll(container => !container) == 0) return;
            var gone = new List<Container>();
            foreach (var container in s_built.Keys)
                if (!container) gone.Add(container);
            foreach (var container in gone) s_built.Remove(container);
        }

        // A chest's builder does not change after it is placed, so the answer is cached.
        private static bool IsPlayerBuilt(Container chest)
        {
            if (s_built.TryGetValue(chest, out var built)) return built;
            var piece = chest.GetComponentInParent<Piece>();

            // Containers on a player or a tombstone are not chests.
            built = !chest.GetComponentInParent<Player>() && !chest.GetComponentInParent<TombStone>() &&
                piece && piece!.IsPlacedByPlayer();
            s_built[chest] = built;
            return built;
        }

        // Distance from the player to the nearest sector that is not sure to be loaded, cached per
        // simulation distance.
        private static float GuaranteedLoadedRadius(SimulationDistance distance)
        {
            // A cached zero radius is never returned, so it is recomputed.
            if (distance.Equals(s_radiusFor) && s_radius > 0f) return s_radius;

            var near = Mathf.Max(0, distance.NearSimulationDistance);
            const float SectorSize = 64f; // ZoneSystem.ZONE_SIZE
            // Starts at the ring just outside the near area; only sectors outside the bounds
            // shrink it.
            var perpendicular = (near + 1) * SectorSize;
            for (var dx = -(near + 1); dx <= near + 1; dx++)
                for (var dy = -(near + 1); dy <= near + 1; dy++)
                {
                    var offsetX = Mathf.Abs(dx);
                    var offsetY = Mathf.Abs(dy);
                    var outsideClassicBounds = offsetX > near || offsetY > near;
                    var outsideTriangularBounds = !distance.IsClassic &&
                        new Vector2(dx, dy).magnitude * SectorSize >= (near + 0.5f) * SectorSize;
                    if (!outsideClassicBounds && !outsideTriangularBounds) continue;

                    // Closest point of this sector's square to the player, who sits in sector 0.
                    var sectorX = Mathf.Max(0, offsetX - 1) * SectorSize;
                    var sectorZ = Mathf.Max(0, offsetY - 1) * SectorSize;
                    perpendicular = Mathf.Min(perpendicular, Mathf.Sqrt(sectorX * sectorX + sectorZ * sectorZ));
                }

            s_radiusFor = distance;
            // Never below one sector.
            s_radius = Mathf.Max(SectorSize, perpendicular);
            return s_radius;
        }
    }
}

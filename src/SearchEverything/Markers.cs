/*
 * Keeps one marker per chest passed to Mark, drawn on a full-screen layer under the HUD root that
 * is built on first use. The marker list and layer are static, and the component the plugin adds
 * drives them each frame. Update drops markers whose chest is destroyed or opened, or whose time
 * has run out, and LateUpdate projects each chest into the layer, hides markers that fall behind
 * the camera, pulses their scale and writes the distance. Each call to Mark replaces the previous
 * set, and exceptions in either loop go to a FrameGuard instead of escaping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ValheimMods.Shared;

namespace SearchEverything
{
    // Shows where the results of a search are: a marker and the distance above each chest that had a hit.
    internal class Markers : MonoBehaviour
    {
        /// <summary>
        /// Each entry owns its GameObject under s_layer, and every path that drops an entry
        /// destroys that object first, so the list and the HUD stay in step.
        /// </summary>
        private static readonly List<Marker> s_markers = new();
        /// <summary>
        /// Built lazily by EnsureLayer; Unity's null test makes a destroyed layer read as missing,
        /// so the next Mark rebuilds it.
        /// </summary>
        private static RectTransform? s_layer;
        private static Canvas? s_canvas;

        public static int Count => s_markers.Count;

        /// <summary>
        /// Replaces any earlier markers. If the HUD is not ready the list stays empty. All markers
        /// share one expiry time and one icon, and destroyed chests in the sequence are skipped.
        /// </summary>
        public static void Mark(IEnumerable<Container> chests, Sprite? icon)
        {
            Clear();
            if (!EnsureLayer()) return;
            // A MarkerSeconds of zero or less means markers never expire; with 30 and Time.time at
            // 100, Until is 130.
            var until = Settings.MarkerSeconds.Value > 0
                ? Time.time + Settings.MarkerSeconds.Value
                : float.MaxValue;
            foreach (var chest in chests)
            {
                if (!chest) continue;
                s_markers.Add(Create(chest, icon, until));
            }
        }

        public static void Clear()
        {
            foreach (var marker in s_markers)
                if (marker.Rect) Destroy(marker.Rect!.gameObject);
            s_markers.Clear();
        }

        private FrameGuard m_guard = null!;

        private void Awake() => m_guard = new FrameGuard(this, "the chest markers");

        private void Update()
        {
            try { Tick(); }
            catch (Exception exception) { m_guard.Report(exception); }
        }

        // Positioned in LateUpdate so the camera has already moved this frame.
        private void LateUpdate()
        {
            try { Position(); }
            catch (Exception exception) { m_guard.Report(exception); }
        }

        /// <summary>
        /// The markers are static, so they are cleared here rather than left on the HUD while
        /// nothing updates them.
        /// </summary>
        private void OnDisable() => Clear();

        private static void Tick()
        {
            // Returns early with no markers, so the dismiss key is only read while something is
            // shown.
            if (s_markers.Count == 0) return;
            if (!Player.m_localPlayer || !s_layer) { Clear(); return; }

            // The dismiss key is ignored while a search box takes typing, so its letter can still
            // be typed.
            if (Hotkeys.Pressed(Settings.DismissKey) && !SearchKeys.IsTyping())
            {
                Clear();
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, "Chest markers cleared");
                return;
            }

            // The chest shown in the inventory screen counts as found, and its marker is dropped
            // below.
            var openContainer = InventoryGui.instance ? InventoryGui.instance!.m_currentContainer : null;
            // Runs backwards so RemoveAt does not shift an entry that has not been checked yet.
            for (var i = s_markers.Count - 1; i >= 0; i--)
            {
                var marker = s_markers[i];
                // A marker goes once its chest is gone or opened, or its time is up.
                if (marker.Chest && marker.Chest != openContainer && Time.time < marker.Until && marker.Rect)
                    continue;
                if (marker.Rect) Destroy(marker.Rect!.gameObject);
                s_markers.RemoveAt(i);
            }
        }

        private static void Position()
        {
            if (s_markers.Count == 0) return;
            var camera = Utils.GetMainCamera();
            if (!camera || !s_canvas) return;
            // An overlay canvas needs a null camera for the conversion; any other render mode uses
            // the canvas's own camera.
            var worldSpace = s_canvas!.renderMode != RenderMode.ScreenSpaceOverlay;
            var eventCamera = worldSpace ? s_canvas!.worldCamera : null;
            // The scale swings between 0.94 and 1.06, one cycle about every 1.57 seconds.
            var pulse = 1f + 0.06f * Mathf.Sin(Time.time * 4f);
            foreach (var marker in s_markers)
            {
                // Above the chest.
                var world = marker.Chest.transform.position + Vector3.up * 1.4f;
                var screen = camera!.WorldToScreenPoint(world);
                var local = Vector2.zero;
                // A point behind the camera has z at or below zero and would project mirrored, so
                // it is hidden. The conversion also fails when the screen ray misses the layer's
                // plane.
                var onScreen = screen.z > 0 &&
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        s_layer, screen, eventCamera, out local);

                // Calls SetActive only when the state changes.
                if (marker.Rect.gameObject.activeSelf != onScreen)
                    marker.Rect.gameObject.SetActive(onScreen);
                if (!onScreen) continue;

                marker.Rect.anchoredPosition = local;
                marker.Rect.localScale = Vector3.one * pulse;

                // Measured from the camera, as NearbyChests.Scan measures from the camera when it
                // has one; 12.6 becomes "13 m".
                var distance = Vector3.Distance(camera.transform.position, marker.Chest.transform.position);
                marker.Text.text = $"{distance:0} m";
            }
        }

        private void OnDestroy() => Clear();

        private static bool EnsureLayer()
        {
            if (s_layer) return true;
            // Without a HUD root there is nowhere to attach the layer, and Mark shows nothing.
            if (!Hud.instance || !Hud.instance!.m_rootObject) return false;

            var gameObject = new GameObject("SearchEverything_Markers", typeof(RectTransform));
            gameObject.transform.SetParent(Hud.instance!.m_rootObject!.transform, false);
            s_layer = gameObject.transform as RectTransform;
            // Anchors from 0 to 1 with zero offsets stretch the layer over the whole HUD root.
            s_layer!.anchorMin = Vector2.zero;
            s_layer!.anchorMax = Vector2.one;
            s_layer!.offsetMin = s_layer!.offsetMax = Vector2.zero;

            // The root canvas decides which camera, if any, turns screen points into layer positions.
            var canvas = gameObject.GetComponentInParent<Canvas>();
            s_canvas = canvas ? canvas!.rootCanvas : null;
            return true;
        }

        /// <summary>
        /// Centre anchors make anchoredPosition measured from the layer's centre, which is where a
        /// new RectTransform's pivot sits and what the local points from Position are relative to.
        /// </summary>
        private static Marker Create(Container chest, Sprite? icon, float until)
        {
            var gameObject = new GameObject("Marker", typeof(RectTransform));
            gameObject.transform.SetParent(s_layer, false);
            var rect = gameObject.transform as RectTransform;
            rect!.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(48, 48);

            // Dark slot frame behind the icon.
            Ui.Stretch(Ui.AddImage(gameObject.transform, "Frame", Ui.SlotSprite(), new Color(0, 0, 0, 0.6f)).rectTransform);
            if (icon)
            {
                // Inset so the icon sits inside the frame.
                var image = Ui.AddImage(gameObject.transform, "Icon", icon, Color.white);
                Ui.Stretch(image.rectTransform, 6f);
                image.preserveAspect = true;
            }

            // A plate hanging below the marker carrying the distance.
            var plate = Ui.AddImage(gameObject.transform, "DistancePlate", null, new Color(0, 0, 0, 0.6f));
            // Anchored at the frame's bottom centre with a top pivot, so the 64 by 22 plate hangs
            // 2 units below the frame.
            plate.rectTransform.anchorMin = plate.rectTransform.anchorMax = new Vector2(0.5f, 0);
            plate.rectTransform.pivot = new Vector2(0.5f, 1);
            plate.rectTransform.anchoredPosition = new Vector2(0, -2);
            plate.rectTransform.sizeDelta = new Vector2(64, 22);
            var text = Ui.AddText(plate.transform, "Distance", 17, Color.white,
                TMPro.TextAlignmentOptions.Center);
            Ui.Stretch(text.rectTransform);

            return new Marker { Chest = chest, Until = until, Rect = rect, Text = text };
        }

        private sealed class Marker
        {
            public Container Chest = null!;
            /// <summary>
            /// A Time.time deadline, compared in Tick.
            /// </summary>
            public float Until;
            public RectTransform Rect = null!;
            public TMPro.TMP_Text Text = null!;
        }
    }
}

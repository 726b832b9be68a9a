/*
 * BepInEx entry point that wires the mod into Unity's callbacks. Awake binds the config first,
 * then creates and hooks the BotManager, builds the BotPanel and detours LocalUser.isUIFocused.
 * Update polls the panel key before updating the panel, FixedUpdate runs the manager, OnGUI draws
 * the panel, and OnDestroy undoes the hook and teardown.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;

namespace FakeFriend
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class FakeFriendPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "FakeFriend";
        public const string PluginName = "FakeFriend";
        public const string PluginVersion = "1.2.0";

        internal static ManualLogSource Log;

        private BotManager manager;
        private BotPanel panel;
        private Hook isUIFocusedHook;
        private string lastError;

        private void Awake()
        {
            Log = Logger;
            // Must precede the manager and panel, which read BotSettings' static entries.
            BotSettings.Bind(Config);
            manager = new BotManager();
            manager.Hook();
            panel = new BotPanel(manager);

            // While the menu captures input, report the local user as UI focused
            // so the own survivor stops reading mouse and keyboard.
            MethodInfo getter = typeof(LocalUser).GetProperty("isUIFocused").GetGetMethod();
            MethodInfo detour  = typeof(FakeFriendPlugin).GetMethod(nameof(LocalUser_get_isUIFocused), BindingFlags.Static | BindingFlags.NonPublic);
            // The MonoMod Hook passes the original getter as the first argument of the detour
            // method.
            isUIFocusedHook = new Hook(getter, detour);
        }

        private void OnDestroy()
        {
            isUIFocusedHook?.Dispose();
            manager.Unhook();
            panel.Destroy();
        }

        private void Update()
        {
            if (BotSettings.PanelKey.Value.IsDown())
            {
                panel.OnKey();
            }
            panel.Update();
        }

        private void FixedUpdate()
        {
            try
            {
                manager.FixedUpdate();
            }
            catch (Exception e)
            {
                // The same exception thrown every tick is logged once, until a different message
                // appears.
                string message = e.ToString();
                if (message != lastError)
                {
                    lastError = message;
                    Log.LogError(e);
                }
            }
        }

        private void OnGUI()
        {
            panel.OnGUI();
        }

        private static bool LocalUser_get_isUIFocused(Func<LocalUser, bool> orig, LocalUser self)
        {
            // While the panel captures input, the original getter is not called at all.
            return BotPanel.CapturesInput || orig(self);
        }
    }
}
